using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Web.Http;
using Windows.Web.Http.Filters;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.JSONUtils;
using Dental.Utils.Portal;
using Dental.Utils.SuiteAPI.Models;
using EResult = Dental.Utils.SuiteAPI.Models.EResult;
using Newtonsoft.Json;
using Windows.System.Profile;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Dental.Utils.SuiteAPI
{
	/// <summary>
	/// A single shared instance holds the HTTP client, the cached server URL and the machine key
	/// for the whole process.
	/// </summary>
	[Singleton]
	[PrivateData]
	public class APIService
	{
		#region Members

		private string _machineKey;
		private string ServerURL = null;
		private HttpClient _httpClient;
		public Uri BaseAddress;
		private readonly Version APIVersion = new Version(1, 0, 2020, 5220);

		public static APIService Instance => Nested.SingletonInstance;

		/// <summary>
		/// Built once, on first use, and then cached for the life of the process. A hardware token
		/// acquired later is not picked up.
		/// </summary>
		public string MachineKey
		{
			get
			{
				if (_machineKey == null)
				{
					var key = new MachineKey
					{
						HardwareID = GetHardwareID()
					};
					key.MachineName.Set(GetMachineName(), false, true, true);
					key.SystemID.Set(GetSystemID(), false, true, true);
					_machineKey = key.JSON();
				}
				return _machineKey;
			}
		}

		/// <summary>
		/// The empty static constructor stops the type from being marked beforefieldinit, so the
		/// instance is created lazily on first access to Instance.
		/// </summary>
		private class Nested
		{
			internal static readonly APIService SingletonInstance = new APIService();

			static Nested()
			{
			}
		}

		#endregion
		#region Perform

		/// <summary>
		/// Double-checked creation: the unlocked read serves the common case, and the second read
		/// inside the lock stops two threads that both saw null from building two clients.
		/// </summary>
		HttpClient GetHttpClient()
		{
			var _localHttpClient = _httpClient;
			if (_localHttpClient != null)
				return _localHttpClient;

			lock (this)
			{
				_localHttpClient = _httpClient;
				if (_localHttpClient != null)
					return _localHttpClient;

				try
				{
					var httpClient = new HttpClient(new HttpBaseProtocolFilter());

					httpClient.DefaultRequestHeaders.Accept.Clear();

					httpClient.DefaultRequestHeaders.Accept.Add(new Windows.Web.Http.Headers.HttpMediaTypeWithQualityHeaderValue("application/json"));
					BrandConfig.GetString("BrandID", out var brand_id);
					httpClient.DefaultRequestHeaders.Add("clientVersion", APIVersion.ToString());
					httpClient.DefaultRequestHeaders.Add("brandID", brand_id);
					httpClient.DefaultRequestHeaders.Add("machineKey", MachineKey);

					// Credentials are sent as plain default headers on every request. A blank
					// login or password is left out rather than sent empty.
					if (UserAccount.Instance.UserToken4Server is UserToken userToken)
					{
						if (!string.IsNullOrWhiteSpace(userToken.UserLogin.Value))
							httpClient.DefaultRequestHeaders.Add("userName", userToken.UserLogin.Value);
						if (!string.IsNullOrWhiteSpace(userToken.UserPassword.Value))
							httpClient.DefaultRequestHeaders.Add("userPWD", userToken.UserPassword.Value);
					}

					// Calling GetServiceURI here also resolves and caches ServerURL before the
					// first request.
					RunningLog.Instance.WriteLine($"Operating on server '{GetServiceURI(string.Empty).ToString()}' with brand '{brand_id}'");
					// The headers are fixed into the client when it is built, so a new login
					// token, brand or machine key only reaches the server after ResetHttpClient
					// drops this instance. If another client is already stored, it is swapped out
					// and disposed.
					Interlocked.Exchange(ref _httpClient, httpClient)?.Dispose();
					return httpClient;

				}
				catch (Exception ex)
				{
					RunningLog.Instance.WriteLine($"{nameof(GetHttpClient)} -> Error: {ex.ToString()}");
					throw;
				}
			}
		}

		/// <summary>
		/// Clears the cached client so the next call rebuilds it with the current headers. Requests
		/// already sent on the old client still hold a reference to the disposed instance.
		/// </summary>
		public void ResetHttpClient()
		{
			lock (this)
			{
				var localHttpClient = Interlocked.Exchange(ref _httpClient, null);
				if (localHttpClient == null)
					return;

				localHttpClient.Dispose();
			}
		}

		#region Get
		
		/// <summary>
		/// Get action where the result of the API call is parsed and validated against an expected type
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> GetAction<T>(string request, params object[] parameter)
		{
			// The request is a composite format string. Literal braces in a path must be doubled,
			// or string.Format throws a FormatException.
			request = string.Format(request, parameter);
			return GetAction<T>(request);
		}
		/// <summary>
		/// Get action where the result of the API call is parsed and validated against an expected type
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> GetAction<T>(string request)
		{
			var result = await SendAndReturnResult(request, HttpMethod.Get);

			// An empty reply body deserializes to default(T), so reference-type results can come
			// back null.
			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());

			return data;
		}

		/// <summary>
		/// Get action where the result of the API call is returned
		/// </summary>
		public Task<string> GetRawAction(string request, params object[] parameter)
		{
			request = string.Format(request, parameter);

			return SendAndReturnResult(request, HttpMethod.Get);
		}

		/// <summary>
		/// Get action where the result of the API call is returned
		/// </summary>
		public Task<byte[]> GetRawBinAction(string request, params object[] parameter)
		{
			request = string.Format(request, parameter);

			return SendAndReturnBinResult(request, HttpMethod.Get);
		}

		#endregion Get
		#region Delete
		
		/// <summary>
		/// Delete action where the result of the API call is parsed and validated against an expected type
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> DeleteAction<T>(string request, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return DeleteAction<T>(request);
		}
		/// <summary>
		/// Delete action where the result of the API call is parsed and validated against an expected type
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> DeleteAction<T>(string request)
		{
			var result = await SendAndReturnResult(request, HttpMethod.Delete);

			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());
		
			return data;
		}

		#endregion Delete
		#region Put

		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PutAction<T>(string request, string content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return PutAction<T>(request, content);
		}

		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes x-www-form-urlencoded as request
		/// </summary>
		public Task<T> PutAction<T>(string request, IReadOnlyDictionary<string, string> content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return PutAction<T>(request, content);
		}

		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PutAction<T>(string request, object content)
		{
			// Versions are written through VersionConverter, and replies are read the same way, so
			// Version fields travel as strings in both directions.
			var jsonContent = JsonConvert.SerializeObject(content, Formatting.None, new VersionConverter());
			return PutAction<T>(request, jsonContent);
		}
		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PutAction<T>(string request, object content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return PutAction<T>(request, JsonConvert.SerializeObject(content, Formatting.None, new VersionConverter()));
		}
		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> PutAction<T>(string request, string content)
		{
			using var jsonContent = GetJsonContent(content);
			var result = await SendAndReturnResult(request, HttpMethod.Put, jsonContent);
			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());

			return data;
		}
		/// <summary>
		/// Put action where the result of the API call is parsed and validated against an expected type
		/// This method writes x-www-form-urlencoded as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> PutAction<T>(string request, IReadOnlyDictionary<string, string> content)
		{
			using var formContent = GetFormUrlContent(content);
			var result = await SendAndReturnResult(request, HttpMethod.Put, formContent);

			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());
		
			return data;
		}
		
		#endregion Put
		#region Post
		
		/// <summary>
		/// Post action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PostAction<T>(string request, string content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			
			return PostAction<T>(request, content);
		}

		/// <summary>
		/// Post action where the result of the API call is parsed and validated against an expected type
		/// This method writes x-www-form-urlencoded as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PostAction<T>(string request, IReadOnlyDictionary<string, string> content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return PostAction<T>(request, content);
		}
		/// <summary>
		/// Post action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public Task<T> PostAction<T>(string request, object content, params object[] parameter)
		{
			request = string.Format(request, parameter);
			return PostAction<T>(request, JsonConvert.SerializeObject(content, Formatting.None, new VersionConverter()));
		}

		/// <summary>
		/// Post action where the result of the API call is parsed and validated against an expected type
		/// This method writes the Json.net default format as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> PostAction<T>(string request, string content)
		{
			// Unlike PutAction, the body is sent as plain text with the default string content
			// type, not as application/json.
			using var stringContent = GetStringContent(content);
			var result = await SendAndReturnResult(request, HttpMethod.Post, stringContent);

			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());
		
			return data;
		}

		/// <summary>
		/// Post action where the result of the API call is parsed and validated against an expected type
		/// This method writes x-www-form-urlencoded as request
		/// </summary>
		/// <typeparam name="T">The API result type</typeparam>
		public async Task<T> PostAction<T>(string request, IReadOnlyDictionary<string, string> content)
		{
			using var formContent = GetFormUrlContent(content);
			var result = await SendAndReturnResult(request, HttpMethod.Post, formContent);

			var data = JsonConvert.DeserializeObject<T>(result, new VersionConverter());
		
			return data;
		}
		
		#endregion Post

		#region Helpers

		/// <summary>
		/// Gets the full URI
		/// </summary>
		/// <param name="request">The request action</param>
		/// <returns>The full URI</returns>
		private Uri GetServiceURI(string request)
		{
			// Resolved only once. A ServerURL set in the brand config after the first call is
			// ignored until the process restarts.
			if (this.ServerURL == null)
			{
				if (!BrandConfig.GetString("ServerURL", out this.ServerURL!) || string.IsNullOrWhiteSpace(this.ServerURL))
				{
					this.ServerURL = "https://portal.DraraLix.example/";
				}
				if (!this.ServerURL.EndsWith("/"))
					this.ServerURL += "/";
			}
			// The request is joined as text, not resolved against a base Uri, so a request
			// starting with "/" produces a double slash.
			return new Uri(this.ServerURL + request);
		}
		
		/// <summary>
		/// Gets the request message
		/// </summary>
		/// <param name="request">The request action</param>
		/// <param name="method">The request method</param>
		/// <returns>The request message</returns>
		private HttpRequestMessage GetServiceMessage(string request, HttpMethod method)
		{
			var serviceUri = GetServiceURI(request);

			var requestMessage = new HttpRequestMessage(method, serviceUri);

			return requestMessage;
		}

		private Task<string> SendAndReturnResult(string request, HttpMethod method)
		{
			var client = GetHttpClient();
			if (client == null)
				throw new NullReferenceException();

			// The send runs on a pool thread so the awaited WinRT operation does not resume on the
			// caller's UI context.
			return Task.Run(async () =>
			{
				using var requestMessage = GetServiceMessage(request, method);

				IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> operation;
				// Only the start of the send is serialized on the shared client. The response
				// itself is awaited outside the lock, so several requests can still be in flight
				// at once.
				lock (client)
				{
					operation = client.SendRequestAsync(requestMessage);
				}
				using (var response = await operation)
				{
					// A non-success status throws here, so callers never parse an error body.
					// FastCall and FastCallList turn that throw into NoServer.
					response.EnsureSuccessStatusCode();

					var result = await response.Content.ReadAsStringAsync();

					return result;
				}
			});
		}

		private Task<byte[]> SendAndReturnBinResult(string request, HttpMethod method)
		{
			var client = GetHttpClient();
			if (client == null)
				throw new NullReferenceException();

			return Task.Run(async () =>
			{
				using var requestMessage = GetServiceMessage(request, method);

				IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> operation;
				lock (client)
				{
					operation = client.SendRequestAsync(requestMessage);
				}
				using (var response = await operation)
				{
					response.EnsureSuccessStatusCode();

					var result = await response.Content.ReadAsBufferAsync();

					return result.ToArray();
				}
			});
		}

		private Task<string> SendAndReturnResult(string request, HttpMethod method, IHttpContent content)
		{
			var client = GetHttpClient();
			if (client == null)
				throw new NullReferenceException();
			
			return Task.Run(async () =>
			{
				using var requestMessage = GetServiceMessage(request, method);

				// The content is owned by the calling PutAction or PostAction through its using.
				// Disposing the request message here may also dispose it, so it must not be reused
				// after the send.
				requestMessage.Content = content;

				IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> operation;
				lock (client)
				{
					operation = client.SendRequestAsync(requestMessage);
				}
				using (var response = await operation)
				{
					response.EnsureSuccessStatusCode();

					var result = await response.Content.ReadAsStringAsync();

					return result;
				}
			});
		}
		
		/// <summary>
		/// Success, AccessDenied, InvalidPassword and NotFound return null, meaning no message is
		/// shown. Callers must handle those codes themselves.
		/// </summary>
		public string? GetResultMessage(APIResultBase result)
		{
			switch (result.ServerResult)
			{
				case EResult.Success:
					return null;
				case EResult.AccessDenied:
					return null;
				case EResult.IncorrectVersion:
					return Resources.GetString("Error_ClientVersionInvalid");
				case EResult.InvalidLogin:
					return Resources.GetString("Error_EmailOrPasswordInvalid");
				case EResult.InvalidPassword:
					return null;
				case EResult.LicenseUsed:
					return Resources.GetString("Error_LicenseUsed");
				case EResult.NoLicense:
					return Resources.GetString("Error_NoLicense");
				case EResult.NoServer:
					return Resources.GetString("Error_ServerNotAvailable");
				case EResult.NotFound:
					return null;
				case EResult.ServerError:
					// An empty string, not null, is returned when the resource is missing, so
					// callers that test for null will still treat this as a message.
					return Resources.GetStringOrDefault("Error_GeneralError", "");
				default:
					return Resources.GetStringOrDefault("Error_GeneralError", "");
			}
		}

		/// <summary>
		/// Get simple json body content
		/// This method should be used with custom data when no query string can be used (eg API endpoint without coded string as query parameter)
		/// </summary>
		/// <param name="content">The content to add to the send with</param>
		/// <returns>The simple content with Json.net standard format</returns>
		private HttpStringContent GetJsonContent(string content) => new HttpStringContent(content, Windows.Storage.Streams.UnicodeEncoding.Utf8, "application/json");

		/// <summary>
		/// Get simple json body content
		/// This method should be used with custom data when no query string can be used (eg API endpoint without coded string as query parameter)
		/// </summary>
		/// <param name="content">The content to add to the send with</param>
		/// <returns>The simple content with default string format</returns>
		private HttpStringContent GetStringContent(string content) => new HttpStringContent(content);

		/// <summary>
		/// Get simple json body content
		/// This method should be used with custom data when no query string can be used (eg API endpoint without coded string as query parameter)
		/// </summary>
		/// <param name="content">The content to add to the send with</param>
		/// <returns>The simple content with x-www-form-urlencoded format</returns>
		private HttpFormUrlEncodedContent GetFormUrlContent(IReadOnlyDictionary<string,string> content)=>new HttpFormUrlEncodedContent(content);
		#region new fast call

		/// <summary>
		/// Never throws. Any transport, status or parse failure is logged, and a result with
		/// ServerResult NoServer is returned instead.
		/// </summary>
		public async Task<APIResult<TOut?>> FastCall<TOut>(string call, object data)
		{
			APIResult<TOut?>? result = null;
			try
			{
				result = await Instance.PutAction<APIResult<TOut?>>(call, data);
			}
			catch (Exception e)
			{
				RunningLog.Instance.WriteLine($"{call} - Error: {e}");
			}
			// A null body, as well as an exception, maps to NoServer.
			return result ?? new APIResult<TOut?> { ServerResult = EResult.NoServer };
		}
		/// <summary>
		/// Same contract as FastCall, but for list results.
		/// </summary>
		public async Task<APIResults<TOut?>> FastCallList<TOut>(string call, object data)
		{
			APIResults<TOut?>? result = null;
			try
			{
				result = await Instance.PutAction<APIResults<TOut?>>(call, data);

			}
			catch (Exception e)
			{
				RunningLog.Instance.WriteLine($"{call} - Error: {e}");
			}
			return result ?? new APIResults<TOut?>
			{
				ServerResult = EResult.NoServer
			};
		}

		#endregion

		/// <summary>
		/// Gets the values of the hardware tokens
		/// </summary>
		/// <returns>The set of hardware tokens</returns>
		private Dictionary<UInt16, List<UInt16>> GetHardwareID()
		{
			var hardwareTokenMap = new Dictionary<UInt16, List<UInt16>>();

			try
			{
				// The HW Token should be provided by the Xaml IWindowedApplication
				var wa = Microsoft.UI.Xaml.Application.Current as IWindowedApplication;

				var hardwareToken = wa?.HWToken;

				// If none yet, try to acquire the HWToken
				if (hardwareToken == null)
				{
					wa?.AcquireHWToken();
					hardwareToken = wa?.HWToken;
				}

				// If still not present, then return an empty HardwareMap
				if (hardwareToken == null)
				{
					// An empty map is returned, rather than null, when no token can be obtained.
					return hardwareTokenMap;
				}

				var tokenId = hardwareToken.Id.ToArray();
				// Each entry is 4 bytes: a UInt16 key followed by a UInt16 value, read in machine
				// byte order. Trailing bytes short of 4 are ignored. For example, 10 bytes yield 2
				// entries.
				var manufactures = tokenId.Length / 4;

				for (int i = 0; i < manufactures; i++)
				{
					var pid = BitConverter.ToUInt16(tokenId, i * 4);
					var sid = BitConverter.ToUInt16(tokenId, i * 4 + 2);

					// Repeated keys collect all their values in one list, in token order.
					if (!hardwareTokenMap.ContainsKey(pid))
						hardwareTokenMap[pid] = new List<UInt16>();

					hardwareTokenMap[pid].Add(sid);
				}
			}
			catch (Exception ex)
			{
				// Any failure still returns whatever entries were collected before it.
				RunningLog.Instance.LogException(ex);
			}

			return hardwareTokenMap;
		}

		/// <summary>
		/// Gets System unique ID
		/// </summary>
		/// <returns>The System unique ID</returns>
		private string GetSystemID()
		{
			try
			{
				var info = SystemIdentification.GetSystemIdForPublisher();
				// The result has the form "Source:base64Id". On failure it is null, and that null
				// is passed to SystemID.Set.
				return $"{info.Source}:{Convert.ToBase64String(info.Id.ToArray())}";
			}
			catch (Exception ex)
			{
				RunningLog.Instance.WriteLine("{0} -> Error: {1}", nameof(GetSystemID), ex);
			}
			return null;
		}

		private string GetMachineName()
		{
			try
			{
				var deviceInfo = new Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation();
				// Returns null on failure, which then becomes the machine name in the key.
				return deviceInfo.FriendlyName;
			}
			catch (Exception ex)
			{
				RunningLog.Instance.WriteLine("{0} -> Error: {1}", nameof(GetMachineName), ex);
			}
			return null;
		}

	#endregion
	#endregion Perform
	}
}
