using System;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.JSONUtils;
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using Windows.Storage.Streams;
using Windows.Web.Http;

namespace Dental.Utils.Portal
{
	/// <summary>
	/// The JSON form the portal's requests and headers are written in.
	/// </summary>
	internal static class ApiJsonConvert
	{
		public static string SerializeObject(object value) => JsonConvert.SerializeObject(value, Formatting.None, new VersionConverter());
	}

	/// <summary>
	/// Runs a portal request; a request that fails to reach the server is logged and gives null.
	/// </summary>
	internal static class PortalConnectionChecker
	{
		public static async Task<T?> TryAsync<T>(Func<Task<T>> request) where T : class
		{
			try
			{
				return await request();
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				return null;
			}
		}
	}

	internal static class PortalHttpExtensions
	{
		/// <summary>
		/// Sends the request; the result holds the response message, or the error when none came.
		/// </summary>
		public static Task<HttpRequestResult> SendRequestWithReceivedDataReportAsync(this HttpClient client, HttpRequestMessage request) =>
			client.TrySendRequestAsync(request).AsTask();

		public static bool IsSuccessStatusCode(this HttpStatusCode code) => (int)code >= 200 && (int)code <= 299;

		/// <summary>
		/// Decodes the buffer as UTF-8; with throwOnInvalid off, invalid bytes become replacement characters.
		/// </summary>
		public static Task<string> ConvertToStringAsUTF8(this IBuffer buffer, bool throwOnInvalid) =>
			Task.FromResult(buffer == null ? null : new UTF8Encoding(false, throwOnInvalid).GetString(buffer.ToArray()));

		public static Task<string> AsString(this IBuffer buffer, bool throwOnInvalid) => buffer.ConvertToStringAsUTF8(throwOnInvalid);

		/// <summary>
		/// The request a response answers, or null when it can no longer be read.
		/// </summary>
		public static HttpRequestMessage TryGetRequestMessage(this HttpResponseMessage response)
		{
			try
			{
				return response?.RequestMessage;
			}
			catch
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Debug checks of the application: a failed check is logged and stops the debugger.
	/// </summary>
	internal static class Appl
	{
		public static void Assert(bool condition, string message, DialogID id)
		{
			if (condition)
				return;
			RunningLog.Instance.WriteLine($"Assertion failed ({id.UniqueID}): {message}");
			Debug.Assert(condition, message);
		}
	}
}
