using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

public partial class DX_Buffer_Vertex<T>
{
	/// <summary>
	/// An empty buffer of count elements, filled later by Upload.
	/// </summary>
	public DX_Buffer_Vertex(DX_Context context, long count)
		: base(context, (int)count, BindFlags.VertexBuffer, ResourceUsage.Dynamic)
	{
	}

	/// <summary>
	/// Writes count elements read from unmanaged memory at src.
	/// </summary>
	public void Upload(nint src, long count)
	{
		Context.MapWriteAndUnmapUnsafe(Buffer, src, count * SizeOfInstance);
	}
}
