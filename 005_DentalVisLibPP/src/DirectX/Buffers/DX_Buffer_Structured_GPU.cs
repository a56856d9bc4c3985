using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Structured buffer that lives on the GPU only: shaders write it (UAV, optionally with an
/// append counter) and read it (SRV).
/// </summary>
public class DX_Buffer_Structured_GPU<T> : DX_BufferResource<T> where T : unmanaged
{
	public DX_Buffer_Structured_GPU(DX_Context context, int count, bool counter = false)
		: base(context, count, BindFlags.ShaderResource | BindFlags.UnorderedAccess, ResourceUsage.Default, ResourceOptionFlags.BufferStructured)
	{
		SRV = Device.CreateShaderResourceView(Buffer, StructuredSRV());
		UAV = Device.CreateUnorderedAccessView(Buffer, StructuredUAV(counter));
	}

	protected override string GetName() => "DX_Buffer_Structured_GPU";
}
