using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX.Buffers;

/// <summary>
/// Constant buffer of Count items of T, padded to whole 16-byte registers. Content is the CPU
/// copy; setting Item (the first entry) or SetItems writes the whole copy to the GPU.
/// </summary>
public class DX_Buffer_Constant<T> : DX_BufferResource<T> where T : unmanaged
{
	public DX_Buffer_Constant(DX_Context context, int count = 1)
		: base(context, count, BindFlags.ConstantBuffer, ResourceUsage.Dynamic,
			byteWidth: (count * Unsafe.SizeOf<T>() + 15) / 16 * 16)
	{
		Content = new T[count];
	}

	public T[] Content { get; }

	public T Item
	{
		get => Content[0];
		set
		{
			Content[0] = value;
			Upload(Content);
		}
	}

	/// <summary>
	/// Writes the items from the first entry on; items past Count are dropped.
	/// </summary>
	public void SetItems(IList<T> items)
	{
		int n = Math.Min(items.Count, Content.Length);
		for (int i = 0; i < n; i++)
			Content[i] = items[i];
		Upload(Content);
	}

	protected override string GetName() => "DX_Buffer_Constant";
}
