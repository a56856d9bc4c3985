/*
 * Raw GPU buffer that shaders read through its SRV and write through its UAV, both viewing the
 * whole buffer as 32-bit words, so Count times sizeof(T) should divide by four.
 */
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Byte-address (raw) buffer that lives on the GPU only.
/// </summary>
public class DX_Buffer_Raw_GPU<T> : DX_BufferResource<T> where T : unmanaged
{
	public DX_Buffer_Raw_GPU(DX_Context context, int count)
		: base(context, count, BindFlags.ShaderResource | BindFlags.UnorderedAccess, ResourceUsage.Default, ResourceOptionFlags.BufferAllowRawViews)
	{
		// The SRV and UAV can only be made here because the base constructor has already created
		// Buffer with the raw-views option these views need.
		SRV = Device.CreateShaderResourceView(Buffer, RawSRV());
		UAV = Device.CreateUnorderedAccessView(Buffer, RawUAV());
	}

	protected override string GetName() => "DX_Buffer_Raw_GPU";
}
