using System;
using System.Threading.Tasks;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Windows.Web.Http;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using WinRT;
using Dental.Utils.Popups;

namespace Dental.Utils.Portal
{
	public partial class PortalServices
	{
		public static PortalServices Instance
		{
			get
			{
				return Nested.SingletonInstance;
			}
		}

		public Uri GetServiceURI(string request)
		{
			FormURL();
			return new Uri(ServerURL + request);
		}

		private void FormURL()
		{
			if (ServerURL == null)
			{
				if (!BrandConfig.GetString("ServerURL", out var url) || string.IsNullOrWhiteSpace(url))
				{
					url = "https://portal.DraraLix.example/";
				}
				if (!url.EndsWith("/"))
					url += "/";

				ServerURL = url;
			}
		}

		public string ServerUrlReadOnly { get { FormURL(); return ServerURL; } }

		private HttpRequestMessage GetServiceMessage(string request, HttpMethod method)
		{
			return new HttpRequestMessage(method, GetServiceURI(request));
		}

		private Task<string> SendAndReturnResult(HttpClient client, string request, HttpMethod method)
		{
			return Task.Run(async () =>
			{
				using var msg = GetServiceMessage(request, method);
				if (UserAccount.Instance.UserToken4Server != null)
					msg.Headers.Add("UserToken", ApiJsonConvert.SerializeObject(UserAccount.Instance.UserToken4Server));
				if (ModuleKey != null)
					msg.Headers.Add("ModuleKey", ModuleKey);
				using var response = (await PortalConnectionChecker.TryAsync(() => client.SendRequestWithReceivedDataReportAsync(msg)))?.ResponseMessage;
				if (response == null || !response.StatusCode.IsSuccessStatusCode())
					return null;
				return await ((await response.Content.ReadAsBufferAsync()).ConvertToStringAsUTF8(false));
			});
		}

		private Task<string> SendAndReturnResult(HttpClient client, string request, HttpMethod method, IHttpContent content)
		{
			return Task.Run(async () =>
			{
				using var msg = GetServiceMessage(request, method);
				if (UserAccount.Instance.UserToken4Server != null)
					msg.Headers.Add("UserToken", ApiJsonConvert.SerializeObject(UserAccount.Instance.UserToken4Server));
				if (ModuleKey != null)
					msg.Headers.Add("ModuleKey", ModuleKey);
				msg.Content = content;
				using var response = (await PortalConnectionChecker.TryAsync(() => client.SendRequestWithReceivedDataReportAsync(msg)))?.ResponseMessage;
				if (response == null || !response.StatusCode.IsSuccessStatusCode())
				{
#if DEBUG
					Appl.Assert(false, $"Caught error: {response?.StatusCode})", new DialogID(0, "file", "method:line"));
					try
					{
						using var loggedMsg = response?.TryGetRequestMessage();
						RunningLog.Instance.Add(LogItem.CategoryEnum.Communication, $"Request: '{request}'{Environment.NewLine}Method: '{method}'{Environment.NewLine}Response status code:  '{response?.StatusCode}'{Environment.NewLine}Response response header:  '{response?.Headers}'{Environment.NewLine}Request message content: '{loggedMsg?.Content}'");
					}
					catch (Exception e)
					{
						RunningLog.Instance.Add(LogItem.CategoryEnum.Communication, $"Request: '{request}'{Environment.NewLine}Method: '{method}'{Environment.NewLine}Response status code:  '{response?.StatusCode}' Logging or message prompting not possible!{Environment.NewLine}Error: {e}");
					}
#endif
					return null;
				}
				return await ((await response.Content.ReadAsBufferAsync()).AsString(false));
			});
		}
	}
}
