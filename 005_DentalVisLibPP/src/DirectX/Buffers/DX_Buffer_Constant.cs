using System.Runtime.CompilerServices;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Constant buffer holding one T (Item), padded to whole 16-byte registers. Setting Item writes it
/// to the GPU; reading it gives the last value set.
/// </summary>
public class DX_Buffer_Constant<T> : DX_BufferResource<T> where T : unmanaged
{
	private T _item;

	public DX_Buffer_Constant(DX_Context context, int count = 1)
		: base(context, count, BindFlags.ConstantBuffer, ResourceUsage.Dynamic,
			byteWidth: (count * Unsafe.SizeOf<T>() + 15) / 16 * 16)
	{
	}

	public T Item
	{
		get => _item;
		set
		{
			_item = value;
			Upload([value]);
		}
	}

	protected override string GetName() => "DX_Buffer_Constant";
}
