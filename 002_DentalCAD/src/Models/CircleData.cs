/*
 * Models files kept on the server behind CircleAccess. CircleData<T> holds parsed Data plus the
 * server's CircleDataInfo, and each subclass supplies text conversion and an empty default.
 * DownloadFile logs in, lists the server files, matches one by Path, reads it through ReadURL and
 * parses it. When no file matches, it writes an empty default, creates and uploads it, and looks
 * once more. DDSModel keeps fixed-width text lines, each parsed into a DDSProgramModel.
 */
namespace Dental.CAD.Models;

using Dental.CAD.Logic.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Newtonsoft.Json;

public class CircleDataInfo
{
	[JsonProperty("path")]
	public string? Path { get; set; }
	[JsonProperty("name")]
	public string? Name { get; set; }
	[JsonProperty("readUrl")]
	public string? ReadURL { get; set; }
	[JsonProperty("writeUrl")]
	public string? WriteURL { get; set; }
	[JsonProperty("deleteUrl")]
	public string? DeleteURL { get; set; }
}

/// <summary>
/// Data is serialised as UTF-8 XML without the extra option passed as false.
/// </summary>
public class CircleJobCard : CircleData<JobCardXML>
{
	public CircleJobCard() :
		base()
	{
		Data = new JobCardXML();
	}

	public override void FromDataString(string s)
	{
		Data = s.FromXMLString<JobCardXML>();
	}

	public override string ToDataString()
	{
		return Data!.AsXMLString<JobCardXML>(UnicodeEncoding.Utf8, false);
	}

	public override void Empty()
	{
		Data = new JobCardXML();
	}

	/// <summary>
	/// Makes the protected base upload callable from outside.
	/// </summary>
	public Task<bool> UploadTextAsync()
	{
		return base.UploadTextAsync();
	}
}

/// <summary>
/// Raw bytes with no text form: both text conversions yield nothing, so only UploadAsync sends the
/// actual bytes.
/// </summary>
public class CircleDPF : CircleData<byte[]>
{
	public override void FromDataString(string s)
	{
		Data = new byte[0];
	}

	public override string ToDataString()
	{
		return string.Empty;
	}

	public override void Empty()
	{
		Data = new byte[0];
	}

	public Task<bool> UploadAsync()
	{
		return CircleAccess.UploadAsync(Info.WriteURL, Data, false);
	}
}

public class DDSProgramModel
{
	private const int _TYPESIZE = 5;
	private const int _NUMBERSIZE = 3;
	private const int _NAMESIZE = 36;
	private const int _PROGRAMSIZE = 104;

	public static string AsProgram(string s)
		=> s[..Math.Min(_PROGRAMSIZE, s.Length)];

	public static string AsName(string s)
		=> s[..Math.Min(_NAMESIZE, s.Length)];

	public static string AsNameWithoutExtension(string s)
		=> s[..Math.Min(29, s.Length)];

	public static bool IsValidName(string s)
		=> s.Length <= 33;
	
	public static string AsType(string s)
		=> s[..Math.Min(_TYPESIZE, s.Length)];

	public DDSProgramModel()
	{
		Type = "+354e";
		Name = string.Empty;
		Program = string.Empty;
	}

	/// <summary>
	/// Fixed layout: Type takes 5 characters, then a space, a 3-character number and a space, so
	/// Name starts at 10 and runs 36 characters; the " *" separator moves Program to index 48, 104
	/// characters long. A line shorter than 152 characters throws.
	/// </summary>
	public DDSProgramModel(string input)
	{
		Type = input[..5];
		var start = _TYPESIZE + 1 + _NUMBERSIZE + 1;
		Name = input.Substring(start, _NAMESIZE);
		start += _NAMESIZE + 1 + 1;
		Program = input.Substring(start, _PROGRAMSIZE);
	}

	public DDSProgramModel(string name, string program)
	{
		Type = "+354r";
		Name = AsName(name);
		Program = AsProgram(program);
	}

	public DDSProgramModel(string type, string name, string program)
	{
		Type = AsType(type);
		Name = AsName(name);
		Program = AsProgram(program);
	}

	public string Type { get; set; }
	public string Name { get; set; }
	public string Program { get; set; }

	public string ToString(int number)
	{
		// Writes the same layout that the parsing constructor reads, 153 characters in total with
		// the closing '*'; number 7 becomes "  7".
		return Type.PadRight(_TYPESIZE, ' ') + " " + number.ToString().PadLeft(_NUMBERSIZE, ' ') + " " + Name.PadRight(_NAMESIZE, ' ') + " *" + Program.PadRight(_PROGRAMSIZE, ' ') + "*";
	}
}

public class DDSModel : CircleData<List<DDSProgramModel>>
{
	public DDSModel() :
		base()
	{
		Data = new List<DDSProgramModel>();
	}

	public override void FromDataString(string s)
	{
		var newData = new List<DDSProgramModel>();
		// A "\r\n" line keeps its '\r' after the closing '*', past the 152 characters the parser
		// reads.
		string[] lines = s.Split('\n');
		foreach (string line in lines)
		{
			if (!line.Equals(string.Empty))
			{
				newData.Add(new DDSProgramModel(line));
			}
		}
		Data = newData;
	}

	public override string ToDataString()
	{
		var res = string.Empty;
		// At most 200 entries are written, each numbered by its index, with no line break after
		// the last.
		var max = Math.Min(Data!.Count, 200);

		for (var i = 0; i < max; ++i)
		{
			res += Data[i].ToString(i) + (i != max - 1 ? "\r\n" : "");
		}
		return res;
	}

	public override void Empty()
	{
		var newData = new List<DDSProgramModel>();
		// Fills 200 slots: one fixed entry at index 0 and 199 default entries with blank names.
		newData.Add(new DDSProgramModel("+354v", "PREHEATING", "00:00 00:00  450 00:00  900   0 04:00    0   0 00:00    0   0 00:00  900 100 00:00 450"));
		for (var i = 1; i < 200; ++i)
		{
			newData.Add(new DDSProgramModel());
		}
		// Replaces the contents in place, so other holders of the same list see the reset.
		Data!.Clear();
		Data.AddRange(newData);
	}

	public void AddProgram(DDSProgramModel program)
	{
		// Slot 1 is reused when its name is blank; otherwise the program is inserted there and
		// later entries shift, so anything pushed past index 199 is not written by ToDataString.
		if (string.IsNullOrWhiteSpace(Data?[1].Name))
		{
			Data[1] = program;
		}
		else
		{
			Data?.Insert(1, program);
		}
	}

	public Task<bool> UploadTextAsync()
	{
		return base.UploadTextAsync();
	}
}

public abstract class CircleData<T>
{
	public abstract void FromDataString(string s);
	public abstract string ToDataString();
	public abstract void Empty();

	protected CircleData()
	{
		Info = new CircleDataInfo();
	}

	public T? Data { get; set; }
	public CircleDataInfo Info { get; set; }

	/// <summary>
	/// POSTs the current text to FileURL plus filePath and, on OK, takes the returned JSON as the
	/// new Info, which carries the URLs later uploads use.
	/// </summary>
	public async Task<bool> CreateOnServer(string filePath, bool abortOnUnauthorized = false)
	{
		try
		{
			var serverResponse = await CircleAccess.HttpPostAsync(CircleAccess.FileURL + filePath, ToDataString());
			if (serverResponse.Item1 == System.Net.HttpStatusCode.OK)
			{
				Info = JsonConvert.DeserializeObject<CircleDataInfo>(serverResponse.Item2)!;
				return true;
			}
			else if (serverResponse.Item1 == System.Net.HttpStatusCode.Unauthorized && !abortOnUnauthorized && await CircleAccess.RefreshServerTokenAsync(SettingsStoreCAD.RALTAREN_User, SettingsStoreCAD.RALTAREN_Pswd))
			{
				return await CreateOnServer(filePath, true);
			}
			return false;
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
			return false;
		}
	}

	public static async Task<TX?> DownloadFile<TX>(TX @this, string url, bool retry = true) where TX : CircleData<T>
	{
		var loggedIn = await CircleAccess.LoginAsync();
		if (loggedIn == false) return null;

		var filesOnServer = await CircleAccess.GetFilesAsync();
		if (filesOnServer is null) return null;

		// Matching is by exact, case-sensitive Path equality.
		var file = filesOnServer.FirstOrDefault(f => (f.Path == url));
		if (file is not null)
		{
			@this.Info = file;
			var serverResponse = await CircleAccess.GetFileAsync(@this.Info.ReadURL!);
			// An empty body counts as a failed download, because GetFileAsync also reports
			// failures as an empty string.
			if (string.IsNullOrEmpty(serverResponse)) return null;
			@this.FromDataString(serverResponse);
			return @this;
		}
		else if (retry)
		{
			@this.Empty();
			// The results of creating and uploading are not looked at; the follow-up call with
			// retry false decides, so each call attempts the creation at most once.
			await @this.CreateOnServer(url);
			await CircleAccess.UploadAsync(@this.Info.WriteURL!, @this.ToDataString());
			return await DownloadFile(@this, url, false);
		}
		return null;
	}

	public async Task SaveAsync(LTSFolder fld, string fileName)
	{
		await DataStorage.WriteFileAsync(fld, fileName, ToDataString());
	}

	/// <summary>
	/// Builds a fresh instance and fills it from a local text file rather than from the server.
	/// </summary>
	public static async Task<TX> LoadAsync<TX>(LTSFolder fld, string fileName) where TX : CircleData<T>, new()
	{
		TX r = new();
		r.FromDataString(await DataStorage.ReadTextFileAsync(fld, fileName));
		return r;
	}

	protected Task<bool> UploadTextAsync()
	{
		// PUTs the text form to the WriteURL that the server returned in Info.
		return CircleAccess.UploadAsync(Info.WriteURL!, ToDataString());
	}
}
