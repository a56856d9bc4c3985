using System.Runtime.CompilerServices;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Vertex (or instance) buffer, rewritten by Upload.
/// </summary>
public partial class DX_Buffer_Vertex<T> : DX_BufferResource<T> where T : unmanaged
{
	public DX_Buffer_Vertex(DX_Context context, T[] data)
		: base(context, data.Length, BindFlags.VertexBuffer, ResourceUsage.Dynamic, data: data)
	{
	}

	/// <summary>
	/// An empty buffer of the given size in bytes, filled later by Upload.
	/// </summary>
	public DX_Buffer_Vertex(DX_Context context, int sizeInBytes)
		: base(context, sizeInBytes / Unsafe.SizeOf<T>(), BindFlags.VertexBuffer, ResourceUsage.Dynamic, byteWidth: sizeInBytes)
	{
	}

	protected override string GetName() => "DX_Buffer_Vertex";
}
