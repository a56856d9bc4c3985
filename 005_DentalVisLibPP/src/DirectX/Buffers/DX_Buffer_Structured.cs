using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Structured buffer the CPU uploads to and downloads from; shaders read it (SRV) and write it
/// (UAV, optionally with an append counter).
/// </summary>
public class DX_Buffer_Structured<T> : DX_BufferResource<T> where T : unmanaged
{
	public DX_Buffer_Structured(DX_Context context, int count, bool counter = false)
		: base(context, count, BindFlags.ShaderResource | BindFlags.UnorderedAccess, ResourceUsage.Default, ResourceOptionFlags.BufferStructured)
	{
		CreateViews(counter);
	}

	public DX_Buffer_Structured(DX_Context context, T[] data)
		: base(context, data.Length, BindFlags.ShaderResource | BindFlags.UnorderedAccess, ResourceUsage.Default, ResourceOptionFlags.BufferStructured, data)
	{
		CreateViews(false);
	}

	private void CreateViews(bool counter)
	{
		SRV = Device.CreateShaderResourceView(Buffer, StructuredSRV());
		UAV = Device.CreateUnorderedAccessView(Buffer, StructuredUAV(counter));
	}

	protected override string GetName() => "DX_Buffer_Structured";
}
