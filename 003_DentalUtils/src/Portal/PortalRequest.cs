/*
 * Defines the request envelopes sent to the portal: one class with no payload, plus one generic
 * class for each payload size from one to twelve values. Every variant carries a UserToken next to
 * its values, all as settable properties, so a serializer can write and read them by name.
 * DebugString renders the payload as comma-joined text and is marked JsonIgnore in every variant,
 * so it is never part of the serialized request.
 */
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	/// <summary>
	/// Envelope with a UserToken and no payload values.
	/// </summary>
	public class PortalRequest : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		/// <summary>
		/// Empty because there is no payload to render.
		/// </summary>
		[JsonIgnore]
		public string DebugString => string.Empty;
	}

	/// <summary>
	/// Single-value form. Its payload property is named Data rather than Data1, so its JSON member
	/// name differs from the multi-value forms.
	/// </summary>
	public class PortalRequest<T> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data { get; set; }

		/// <summary>
		/// Interpolation calls ToString on Data and renders null as an empty string, so a null
		/// payload yields "".
		/// </summary>
		[JsonIgnore]
		public string DebugString => $"{Data}";
	}

	/// <summary>
	/// From two values up, payloads are numbered Data1, Data2 and so on, matching the order of the
	/// type parameters.
	/// </summary>
	public class PortalRequest<T, U> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }

		/// <summary>
		/// Values are joined with commas and no spaces. For example, Data1 = 42 and Data2 = null
		/// give "42,".
		/// </summary>
		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2}";
	}

	public class PortalRequest<T, U, V> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3}";
	}

	public class PortalRequest<T, U, V, W> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4}";
	}

	public class PortalRequest<T, U, V, W, X> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5}";
	}

	public class PortalRequest<T, U, V, W, X, Y> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6}";
	}

	public class PortalRequest<T, U, V, W, X, Y, Z> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7}";
	}

	/// <summary>
	/// From eight values on, the type parameter names restart at A, but the property numbers keep
	/// counting, so A is the type of Data8.
	/// </summary>
	public class PortalRequest<T, U, V, W, X, Y, Z, A> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }
		public A Data8 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7},{Data8}";
	}

	public class PortalRequest<T, U, V, W, X, Y, Z, A, B> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }
		public A Data8 { get; set; }
		public B Data9 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7},{Data8},{Data9}";
	}

	public class PortalRequest<T, U, V, W, X, Y, Z, A, B, C> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }
		public A Data8 { get; set; }
		public B Data9 { get; set; }
		public C Data10 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7},{Data8},{Data9},{Data10}";
	}

	public class PortalRequest<T, U, V, W, X, Y, Z, A, B, C, D> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }
		public A Data8 { get; set; }
		public B Data9 { get; set; }
		public C Data10 { get; set; }
		public D Data11 { get; set; }

		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7},{Data8},{Data9},{Data10},{Data11}";
	}

	/// <summary>
	/// Largest form here: twelve values, Data1 to Data12, with E as the type of Data12.
	/// </summary>
	public class PortalRequest<T, U, V, W, X, Y, Z, A, B, C, D, E> : IPortalRequest
	{
		public UserToken UserToken { get; set; }

		public T Data1 { get; set; }
		public U Data2 { get; set; }
		public V Data3 { get; set; }
		public W Data4 { get; set; }
		public X Data5 { get; set; }
		public Y Data6 { get; set; }
		public Z Data7 { get; set; }
		public A Data8 { get; set; }
		public B Data9 { get; set; }
		public C Data10 { get; set; }
		public D Data11 { get; set; }
		public E Data12 { get; set; }

		/// <summary>
		/// A value whose own text contains a comma cannot be told apart from a separator. For
		/// example, Data1 = "a,b" reads like two values.
		/// </summary>
		[JsonIgnore]
		public string DebugString => $"{Data1},{Data2},{Data3},{Data4},{Data5},{Data6},{Data7},{Data8},{Data9},{Data10},{Data11},{Data12}";
	}
}
