/*
 * Reads and writes PLY list properties, where each element is a count followed by that many
 * values, in either whitespace-token text or binary form. The generic base keeps one inner list
 * per element and handles the count prefix, the bounds checks and the cursors. Derived classes
 * only parse and format single values of their type. Readers append one list per call and advance
 * the caller's index. Writers emit one list per call from a private cursor, so they must be called
 * once per element, in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Dental.Utils;

namespace Dental.VisLibPP.FileFormats
{
	/// <typeparam name="T">type of data stored as list</typeparam>
	/// <typeparam name="TIndex">data type of index storage</typeparam>
	/// <seealso cref="Dental.VisLibPP.FileFormats.ITypedPLYProperty{System.Collections.Generic.List{T}}" />
	public abstract class ListPLYProperty<T, TIndex> : ITypedPLYProperty<List<T>> where T : struct where TIndex : struct
	{
		/// <summary>
		/// One inner list per element, in read order; FromText/FromBinary append here and
		/// ToText/ToBinary read back from here.
		/// </summary>
		private readonly List<List<T>> _data = new List<List<T>>();
		/// <summary>
		/// Write cursor shared by ToText and ToBinary; it only advances, so once it reaches
		/// Data.Count further writes on this instance emit nothing.
		/// </summary>
		private int _position;
		public string Name { get; set; }
		/// <summary>
		/// Bytes per value in binary form; it advances idx and feeds the bounds check, so it must
		/// equal what FromBinaryImpl consumes, e.g. 4 for Int32.
		/// </summary>
		public int ItemSize { get; set; }
		/// <summary>
		/// Width of the binary count prefix: 1, 2 or 4. Any other value reads a count of 0 (idx
		/// still moves by IndexSize) and writes no prefix.
		/// </summary>
		public int IndexSize { get; set; }

		public List<List<T>> Data { get { return _data; } }
		/// <summary>
		/// Returns null for an unparseable token; FromText then drops that value, so a list can end
		/// up shorter than its stated count.
		/// </summary>
		protected abstract T? FromTextImpl(string s);
		protected abstract void ToTextImpl(T val, StringBuilder sb);
		protected abstract T FromBinaryImpl(byte[] a, int idx);
		protected abstract void ToBinaryImpl(List<byte> dst, T src);

		public Type ItemType { get { return typeof(T); } }
		public Type IndexType { get { return typeof(TIndex); } }
		/// <summary>
		/// s holds the line's tokens and idx points at the count token. For example, "3 0 1 2" with
		/// idx 0 yields [0, 1, 2] and leaves idx at 4.
		/// </summary>
		public void FromText(string[] s, ref int idx)
		{
			// 2 0 2 1 2 or 5 2 3 4 5 6 7
			var count = s[idx++].AsInt().GetValueOrDefault();
			// An unparseable count has already become 0. A count larger than the tokens left, e.g.
			// 5 with 3 remaining, throws before any list is added.
			if (count < 0 || count > s.Length - idx)
				throw new InvalidDataException(string.Format("PLY list property '{0}' has an invalid item count {1}.", Name, count));
			var list = new List<T>();
			_data.Add(list);

			list.Capacity = count;

			for (var i = 0; i < count; i++)
			{
				var p = FromTextImpl(s[idx++]);
				if (p != null)
					list.Add(p.Value);
			}
		}

		/// <summary>
		/// Writes the count, then each value preceded by a space, with no line ending.
		/// </summary>
		public void ToText(StringBuilder sb)
		{
			if (_position >= _data.Count)
				return;
			var l = _data[_position++];

			sb.Append(l.Count);

			foreach (var val in l)
			{
				sb.Append(' ');
				ToTextImpl(val, sb);
			}
		}

		/// <summary>
		/// The count and the values are decoded with BitConverter, so the machine byte order
		/// applies.
		/// </summary>
		public void FromBinary(byte[] array, ref int idx)
		{
			var count = 0;
			switch (IndexSize)
			{
				case 1:
					count = array[idx];
					break;
				case 2:
					// Signed read: a 2-byte prefix of 0x8000 or more comes out negative and is
					// rejected below.
					count = BitConverter.ToInt16(array, idx);
					break;
				case 4:
					count = BitConverter.ToInt32(array, idx);
					break;
			}
			idx += IndexSize;

			// The long arithmetic keeps count * ItemSize from overflowing. For example, count 10
			// with ItemSize 4 needs at least 40 bytes after the prefix.
			if (count < 0 || (long)count * Math.Max(ItemSize, 0) > (long)array.Length - idx)
				throw new InvalidDataException(string.Format("PLY list property '{0}' has an invalid item count {1}.", Name, count));

			var list = new List<T>();
			_data.Add(list);
			list.Capacity = count;
			
			for(var i = 0; i < count; i++)
			{
				// FromBinaryImpl reads at idx without moving it; this loop steps idx by ItemSize.
				list.Add(FromBinaryImpl(array, idx));
				idx += ItemSize;
			}
		}

		public void ToBinary(List<byte> dst)
		{
			if (_position >= _data.Count)
				return;
			var l = _data[_position++];

			switch(IndexSize)
			{
				case 1:
					dst.Add((byte)l.Count);
					break;
				case 2:
					dst.AddRange(BitConverter.GetBytes((ushort)l.Count));
					break;
				case 4:
					dst.AddRange(BitConverter.GetBytes((int)l.Count));
					break;
			}
			
			foreach (var val in l)
				ToBinaryImpl(dst, val);
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.SByte, System.Byte&gt;" />
	public class Int8ListPlyProperty : ListPLYProperty<sbyte, byte>
	{
		protected override sbyte? FromTextImpl(string s)
		{
			return s.AsInt8();
		}

		protected override sbyte FromBinaryImpl(byte[] a, int idx)
		{
			// Reinterprets the raw byte, e.g. 0xFF becomes -1.
			return (sbyte)a[idx];
		}

		protected override void ToTextImpl(sbyte val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, sbyte src)
		{
			// Inverse of FromBinaryImpl, e.g. -1 is stored as 0xFF.
			dst.Add((byte)src);
		}
	}
	
	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.Byte, System.Byte&gt;" />
	public class UInt8ListPlyProperty : ListPLYProperty<byte, byte>
	{
		protected override byte? FromTextImpl(string s)
		{
			return s.AsUInt8();
		}

		protected override byte FromBinaryImpl(byte[] a, int idx)
		{
			return a[idx];
		}

		protected override void ToTextImpl(byte val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, byte src)
		{
			dst.Add(src);
		}
	}
	
	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.Int16, System.Byte&gt;" />
	public class Int16ListPlyProperty : ListPLYProperty<Int16, byte>
	{
		protected override Int16? FromTextImpl(string s)
		{
			return s.AsInt16();
		}

		protected override short FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToInt16(a, idx);
		}

		protected override void ToTextImpl(short val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, short src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.UInt16, System.Byte&gt;" />
	public class UInt16ListPlyProperty : ListPLYProperty<UInt16, byte>
	{
		protected override UInt16? FromTextImpl(string s)
		{
			return s.AsUInt16();
		}

		protected override ushort FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToUInt16(a, idx);
		}

		protected override void ToTextImpl(ushort val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, ushort src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.Int32, System.Byte&gt;" />
	public class Int32ListPlyProperty : ListPLYProperty<Int32, byte>
	{
		protected override Int32? FromTextImpl(string s)
		{
			return s.AsInt32();
		}

		protected override int FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToInt32(a, idx);
		}

		protected override void ToTextImpl(int val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, int src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.UInt32, System.Byte&gt;" />
	public class UInt32ListPlyProperty : ListPLYProperty<UInt32, byte>
	{
		protected override UInt32? FromTextImpl(string s)
		{
			return s.AsUInt32();
		}

		protected override uint FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToUInt32(a, idx);
		}

		protected override void ToTextImpl(uint val, StringBuilder sb)
		{
			sb.Append(val);
		}

		protected override void ToBinaryImpl(List<byte> dst, uint src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.Single, System.Byte&gt;" />
	public class Float32ListPlyProperty : ListPLYProperty<float, byte>
	{
		protected override float? FromTextImpl(string s)
		{
			return s.AsFloat32();
		}

		protected override float FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToSingle(a, idx);
		}

		protected override void ToTextImpl(float val, StringBuilder sb)
		{
			// The invariant culture keeps '.' as the decimal separator in any locale, so 0.5 is
			// never written as "0,5".
			sb.Append(val.ToString(CultureInfo.InvariantCulture));
		}

		protected override void ToBinaryImpl(List<byte> dst, float src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}

	/// <seealso cref="Dental.VisLibPP.FileFormats.ListPLYProperty&lt;System.Double, System.Byte&gt;" />
	public class Float64ListPlyProperty : ListPLYProperty<double, byte>
	{
		protected override double? FromTextImpl(string s)
		{
			return s.AsFloat64();
		}

		protected override double FromBinaryImpl(byte[] a, int idx)
		{
			return BitConverter.ToDouble(a, idx);
		}

		protected override void ToTextImpl(double val, StringBuilder sb)
		{
			// The invariant culture keeps the text parseable whatever the current locale.
			sb.Append(val.ToString(CultureInfo.InvariantCulture));
		}

		protected override void ToBinaryImpl(List<byte> dst, double src)
		{
			dst.AddRange(BitConverter.GetBytes(src));
		}
	}
}
