using System.Runtime.CompilerServices;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Base of the GPU buffers: a buffer of Count elements of T. Dynamic buffers are written by
/// mapping, the others through an update; every buffer is read back through a staging copy made
/// on the first download.
/// </summary>
public abstract class DX_BufferResource<T> : DX_Resource where T : unmanaged
{
	protected ID3D11Buffer Buffer;
	protected ID3D11Buffer CopyBuffer;
	private readonly bool _dynamic;

	public readonly int Count;

	protected DX_BufferResource(DX_Context context, int count, BindFlags bindFlags, ResourceUsage usage = ResourceUsage.Default,
		ResourceOptionFlags miscFlags = ResourceOptionFlags.None, T[] data = null, int byteWidth = 0)
		: base(context, byteWidth > 0 ? byteWidth : (long)count * Unsafe.SizeOf<T>())
	{
		Count = count;
		_dynamic = usage == ResourceUsage.Dynamic;
		var desc = new BufferDescription((uint)(byteWidth > 0 ? byteWidth : count * Unsafe.SizeOf<T>()), bindFlags, usage,
			_dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None, miscFlags,
			miscFlags.HasFlag(ResourceOptionFlags.BufferStructured) ? SizeOfInstance : 0);
		Buffer = data != null && data.Length > 0
			? Device.CreateBuffer(data, desc)
			: Device.CreateBuffer(desc);
	}

	/// <summary>
	/// Size of one element in bytes, the vertex stride for vertex buffers.
	/// </summary>
	public uint SizeOfInstance => (uint)Unsafe.SizeOf<T>();

	internal ID3D11Buffer ExtBuffer => Buffer;

	public virtual void Upload(T[] src)
	{
		if (_dynamic)
			Context.MapWriteAndUnmap(Buffer, src);
		else
			Context.UpdateBuffer(src, Buffer, Unsafe.SizeOf<T>());
	}

	/// <summary>
	/// Reads the first dst.Length elements (at most Count).
	/// </summary>
	public virtual void Download(T[] dst)
	{
		Sync();
		Context.Device.IC.MapReadAndUnmap(Buffer, dst, System.Math.Min(dst.Length, Count), Unsafe.SizeOf<T>(), ref CopyBuffer);
	}

	/// <summary>
	/// Clears every element through the unordered access view, to zero when no value is given.
	/// </summary>
	public new void ClearUAV(Int4 values = default)
	{
		base.ClearUAV(values);
	}

	/// <summary>
	/// The append counter of the view starts from zero at the next binding.
	/// </summary>
	public void StartFromZero()
	{
		Context.StartUAVFromZero(UAV);
	}

	protected ShaderResourceViewDescription StructuredSRV(Format format = Format.Unknown) => new()
	{
		ViewDimension = ShaderResourceViewDimension.Buffer,
		Format = format,
		Buffer = new BufferShaderResourceView { FirstElement = 0, NumElements = (uint)Count }
	};

	protected UnorderedAccessViewDescription StructuredUAV(bool counter, Format format = Format.Unknown) => new()
	{
		ViewDimension = UnorderedAccessViewDimension.Buffer,
		Format = format,
		Buffer = new BufferUnorderedAccessView
		{
			FirstElement = 0,
			NumElements = (uint)Count,
			Flags = counter ? BufferUnorderedAccessViewFlags.Counter : BufferUnorderedAccessViewFlags.None
		}
	};

	/// <summary>
	/// Raw views address the buffer in 32-bit words.
	/// </summary>
	protected ShaderResourceViewDescription RawSRV() => new()
	{
		ViewDimension = ShaderResourceViewDimension.BufferExtended,
		Format = Format.R32_Typeless,
		BufferEx = new BufferExtendedShaderResourceView { FirstElement = 0, NumElements = (uint)(Count * Unsafe.SizeOf<T>() / 4), Flags = BufferExtendedShaderResourceViewFlags.Raw }
	};

	protected UnorderedAccessViewDescription RawUAV() => new()
	{
		ViewDimension = UnorderedAccessViewDimension.Buffer,
		Format = Format.R32_Typeless,
		Buffer = new BufferUnorderedAccessView { FirstElement = 0, NumElements = (uint)(Count * Unsafe.SizeOf<T>() / 4), Flags = BufferUnorderedAccessViewFlags.Raw }
	};

	protected override void CleanUp()
	{
		CopyBuffer?.Dispose();
		CopyBuffer = null;
		Buffer?.Dispose();
		Buffer = null;
		base.CleanUp();
	}
}
