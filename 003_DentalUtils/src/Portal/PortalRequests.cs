/*
 * Every overload reads Token at the moment it is called, because Token is an expression-bodied
 * property, so a request built before sign-in keeps the default token and one built after carries
 * the user's token. The overloads differ only in how many arguments they take. One argument goes
 * to Data; two to twelve go to Data1 upward in the order given, and the type parameters let each
 * slot keep its argument's static type. Each call returns a new request object, and nothing is
 * cached or shared between requests.
 */
using Dental.Utils.Core;

namespace Dental.Utils.Portal
{
	/// <summary>
	/// Builds the request envelope for a portal call: the signed-in user's token (the default token
	/// with the machine key when nobody is signed in) and the arguments in order as Data, or Data1 to
	/// Data12.
	/// </summary>
	public static class PortalRequests
	{
		/// <summary>
		/// The ?? falls back only when UserToken4Server is null; a non-null token is used as it is,
		/// with no check here. GetDefaultUserToken is called anew on every fallback.
		/// </summary>
		private static UserToken Token => UserAccount.Instance.UserToken4Server ?? PortalServices.Instance.GetDefaultUserToken();

		/// <summary>
		/// Only UserToken is set on the request with no arguments.
		/// </summary>
		public static PortalRequest Get() => new() { UserToken = Token };

		/// <summary>
		/// A single argument goes to Data, not Data1: Get(42) gives a PortalRequest&lt;int&gt; with
		/// Data = 42.
		/// </summary>
		public static PortalRequest<T> Get<T>(T data) => new() { UserToken = Token, Data = data };

		/// <summary>
		/// From two arguments on, slot n takes argument n. Get("a", 5) sets Data1 = "a" and Data2 =
		/// 5, so swapping the arguments swaps both the slots and the type order.
		/// </summary>
		public static PortalRequest<T, U> Get<T, U>(T data1, U data2)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2 };

		public static PortalRequest<T, U, V> Get<T, U, V>(T data1, U data2, V data3)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3 };

		public static PortalRequest<T, U, V, W> Get<T, U, V, W>(T data1, U data2, V data3, W data4)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4 };

		public static PortalRequest<T, U, V, W, X> Get<T, U, V, W, X>(T data1, U data2, V data3, W data4, X data5)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5 };

		public static PortalRequest<T, U, V, W, X, Y> Get<T, U, V, W, X, Y>(T data1, U data2, V data3, W data4, X data5, Y data6)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6 };

		public static PortalRequest<T, U, V, W, X, Y, Z> Get<T, U, V, W, X, Y, Z>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7 };

		public static PortalRequest<T, U, V, W, X, Y, Z, A> Get<T, U, V, W, X, Y, Z, A>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7, A data8)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7, Data8 = data8 };

		public static PortalRequest<T, U, V, W, X, Y, Z, A, B> Get<T, U, V, W, X, Y, Z, A, B>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7, A data8, B data9)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7, Data8 = data8, Data9 = data9 };

		public static PortalRequest<T, U, V, W, X, Y, Z, A, B, C> Get<T, U, V, W, X, Y, Z, A, B, C>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7, A data8, B data9, C data10)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7, Data8 = data8, Data9 = data9, Data10 = data10 };

		public static PortalRequest<T, U, V, W, X, Y, Z, A, B, C, D> Get<T, U, V, W, X, Y, Z, A, B, C, D>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7, A data8, B data9, C data10, D data11)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7, Data8 = data8, Data9 = data9, Data10 = data10, Data11 = data11 };

		/// <summary>
		/// Twelve is the most arguments any overload takes; a call with more has no overload to
		/// bind to.
		/// </summary>
		public static PortalRequest<T, U, V, W, X, Y, Z, A, B, C, D, E> Get<T, U, V, W, X, Y, Z, A, B, C, D, E>(T data1, U data2, V data3, W data4, X data5, Y data6, Z data7, A data8, B data9, C data10, D data11, E data12)
			=> new() { UserToken = Token, Data1 = data1, Data2 = data2, Data3 = data3, Data4 = data4, Data5 = data5, Data6 = data6, Data7 = data7, Data8 = data8, Data9 = data9, Data10 = data10, Data11 = data11, Data12 = data12 };
	}
}
