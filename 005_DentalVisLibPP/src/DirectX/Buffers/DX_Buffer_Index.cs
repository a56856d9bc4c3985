using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// 32-bit index buffer (R32_UInt), as the draw calls bind it.
/// </summary>
public class DX_Buffer_Index : DX_BufferResource<int>
{
	public DX_Buffer_Index(DX_Context context, int[] indices)
		: base(context, indices.Length, BindFlags.IndexBuffer, ResourceUsage.Default, data: indices)
	{
	}

	protected override string GetName() => "DX_Buffer_Index";
}
