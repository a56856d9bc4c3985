/*
 * Talks to a token-protected HTTP file server whose addresses come from string resources.
 * LoginAsync stores the server's token set in the shared static Access. Every request helper then
 * sends Access.TokenType and Access.Token as the Authorization header, so a login has to come
 * before the other calls. GetFileAsync, both UploadAsync overloads and GetFilesAsync react to an
 * Unauthorized status by refreshing the token with the stored settings credentials and calling
 * themselves again once, with abortOnUnauthorized set to true. Exceptions are logged and turned
 * into an empty string, false or null instead of being rethrown.
 */
namespace Dental.CAD.Models;

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Newtonsoft.Json;

/// <summary>
/// JSON shape of the token response; the "id_token" field is the one used as the bearer value in
/// Token.
/// </summary>
public class CircleAccessToken
{
	[JsonProperty("token_type")]
	public string? TokenType { get; set; }
	[JsonProperty("id_token")]
	public string? Token { get; set; }
	[JsonProperty("expires_in")]
	public int ExpiresIn { get; set; }
	[JsonProperty("refresh_token")]
	public string? RefreshToken { get; set; }
}

public static class CircleAccess
{
	public static readonly string Server = Resources.GetString("Config_RALTAREN_Server");
	/// <summary>
	/// The server address is prefixed to each path; TokenURL and RefreshURL are format strings
	/// whose placeholders string.Format fills with the escaped user, password and refresh token.
	/// </summary>
	public static readonly string TokenURL = Server + Resources.GetString("Config_RALTAREN_TokenURL");
	public static readonly string RefreshURL = Server + Resources.GetString("Config_RALTAREN_RefreshURL");
	public static readonly string FileURL = Server + Resources.GetString("Config_RALTAREN_FileURL");
	public static readonly string TrixDDSPath = Resources.GetString("Config_RALTAREN_TrixDDSPath");
	public static readonly string TrixDPFPath = Resources.GetString("Config_RALTAREN_TrixDPFPath");
	public static readonly string TrixSTLPath = Resources.GetString("Config_RALTAREN_TrixSTLPath");
	public static readonly string TrixJCPath = Resources.GetString("Config_RALTAREN_TrixJCPath");

	/// <summary>
	/// Shared by every request in the process; a login replaces the whole object, while a refresh
	/// only overwrites Token.
	/// </summary>
	public static CircleAccessToken Access { get; set; } = new CircleAccessToken();

	static async Task<Tuple<HttpStatusCode, string>> HttpAnswerAsync(HttpWebRequest request, CancellationToken ct = default)
	{
		var res = string.Empty;
		HttpStatusCode status;

		// WaitAsync lets ct end the wait, but the request itself does not receive the token.
		using (var response = (HttpWebResponse)await request.GetResponseAsync().WaitAsync(ct))
		{
			status = response.StatusCode;
			using (var dataStream = response.GetResponseStream())
			using (var reader = new StreamReader(dataStream))
			{
				res = await reader.ReadToEndAsync();
			}
		}
		return new Tuple<HttpStatusCode, string>(status, res);
	}

	// allgemeine Funktionalitäten
	public static Task<Tuple<HttpStatusCode, string>> HttpGetAsync(string url, CancellationToken ct = default)
	{
		var request = (HttpWebRequest)WebRequest.Create(url);

		request.Method = "GET";
		// Header value is type and token joined by one space, for example "Bearer abc"; before any
		// login both are null and the value is a single space.
		request.Headers.Add("Authorization", Access.TokenType + " " + Access.Token);

		return HttpAnswerAsync(request, ct);
	}

	public static async Task<bool> LoginAsync(string? user, string? password, CancellationToken ct = default)
	{
		if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return false;
		try
		{
			// Escaping keeps special characters from breaking the query, for example "a b&c"
			// becomes "a%20b%26c".
			var url = string.Format(TokenURL, Uri.EscapeDataString(user), Uri.EscapeDataString(password));
			var serverResponse = await HttpGetAsync(url, ct);
			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				// The whole token set is replaced, including TokenType and RefreshToken, which a
				// later refresh reuses.
				Access = Newtonsoft.Json.JsonConvert.DeserializeObject<CircleAccessToken>(serverResponse.Item2)!;
				return true;
			}
			return false;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return false;
		}
	}

	public static Task<bool> LoginAsync()
	{
		// Uses the credentials kept in the CAD settings, the same ones the refresh paths use.
		return LoginAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd);
	}

	public static Task<Tuple<HttpStatusCode, string>> HttpPutAsync(string url, string content, byte[]? customData = null)
	{
		var request = (HttpWebRequest)WebRequest.Create(url);

		request.Method = "PUT";
		request.Headers.Add("Authorization", Access.TokenType + " " + Access.Token);
		// Raw bytes take precedence; content is only encoded as UTF-8 when customData is null.
		var payLoad = customData ?? Encoding.UTF8.GetBytes(content);

		// The length has to be set before GetRequestStream opens the body; the payload is then
		// written synchronously before the response is awaited.
		request.ContentLength = payLoad.Length;

		using (var dataStream = request.GetRequestStream())
		{
			dataStream.Write(payLoad, 0, payLoad.Length);
		}
		return HttpAnswerAsync(request);
	}

	public static Task<Tuple<HttpStatusCode, string>> HttpPostAsync(string url, string content)
	{
		var request = (HttpWebRequest)WebRequest.Create(url);

		request.Method = "POST";
		request.Headers.Add("Authorization", Access.TokenType + " " + Access.Token);
		var payLoad = Encoding.UTF8.GetBytes(content);

		request.ContentLength = payLoad.Length;

		using (var dataStream = request.GetRequestStream())
		{
			dataStream.Write(payLoad, 0, payLoad.Length);
		}
		return HttpAnswerAsync(request);
	}

	public static async Task<bool> RefreshServerTokenAsync(string user, string password)
	{
		if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return false;
		try
		{
			// A missing refresh token is sent as an empty value rather than skipping the call.
			var url = string.Format(RefreshURL, Uri.EscapeDataString(user), Uri.EscapeDataString(password), Uri.EscapeDataString(Access.RefreshToken ?? string.Empty));
			var serverResponse = await HttpGetAsync(url);

			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				// Only Token changes, so TokenType and RefreshToken from the last login stay in
				// use; a response without "access_token" leaves Token null.
				Access.Token = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(serverResponse.Item2)!.GetValueOrDefault("access_token");
				return true;
			}
			return false;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return false;
		}
	}

	public static async Task<string> GetFileAsync(string fileName, bool abortOnUnauthorized = false)
	{
		try
		{
			var serverResponse = await HttpGetAsync(fileName);

			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				return serverResponse.Item2;
			}
			else if (serverResponse.Item1 == HttpStatusCode.Unauthorized && !abortOnUnauthorized)
			{
				// The retry passes true, so a second Unauthorized returns string.Empty instead of
				// refreshing again.
				if (await RefreshServerTokenAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd))
				{
					return await GetFileAsync(fileName, true);
				}
			}
			return string.Empty;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return string.Empty;
		}
	}

	public static async Task<bool> UploadAsync(string url, string content, bool abortOnUnauthorized = false)

	{
		try
		{
			var serverResponse = await HttpPutAsync(url, content);

			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				return true;
			}
			else if (serverResponse.Item1 == HttpStatusCode.Unauthorized && !abortOnUnauthorized)
			{
				if (await RefreshServerTokenAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd))
				{
					return await UploadAsync(url, content, true);
				}
			}
			return false;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return false;
		}
	}

	public static async Task<bool> UploadAsync(string url, byte[] customData, bool abortOnUnauthorized = false)

	{
		try
		{
			var serverResponse = await HttpPutAsync(url, string.Empty, customData);

			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				return true;
			}
			else if (serverResponse.Item1 == HttpStatusCode.Unauthorized && !abortOnUnauthorized)
			{
				if (await RefreshServerTokenAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd))
				{
					return await UploadAsync(url, customData, true);
				}
			}
			return false;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return false;
		}
	}

	public static async Task<List<CircleDataInfo>?> GetFilesAsync(bool abortOnUnauthorized = false)
	{
		try
		{
			var serverResponse = await HttpGetAsync(FileURL);

			if (serverResponse.Item1 == HttpStatusCode.OK)
			{
				// The list sits under the "list" key; if that key is absent, null is returned,
				// just as for a failed request.
				return JsonConvert.DeserializeObject<Dictionary<string, List<CircleDataInfo>>>(serverResponse.Item2)!.GetValueOrDefault("list");
			}
			else if (serverResponse.Item1 == HttpStatusCode.Unauthorized && !abortOnUnauthorized)
			{
				if (await RefreshServerTokenAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd))
				{
					return await GetFilesAsync(true);
				}
			}
			return null;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return null;
		}
	}
}
