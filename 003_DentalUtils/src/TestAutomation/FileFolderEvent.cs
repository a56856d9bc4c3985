/*
 * Describes a file or folder pick or write as an automation event with an ID, the chosen paths and
 * three flags. Serialize emits the signature, the flags, the path count, each path encoded by the
 * string codec and finally the ID, separated by '?'. Deserialize reads the same sequence back and
 * returns null when the signature, the flag length or the count does not fit.
 */
using System.Text;
using Microsoft.Win32;
using Windows.Storage.Pickers;
using Windows.Storage;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Generated for any file or folder reading/writing that is not going through the
/// TreeView control         
/// </summary>
public class FileFolderEvent : IAutomationEvent
{
    public const string Signature = "FFE";

    public const char TrueFlag = 't';
    public const char FalseFlag = 'f';

    public readonly string UniqueID;

    public readonly string[] Paths;

    public readonly bool IsMultiple;
    public readonly bool IsFolder;
    public readonly bool IsWrite;

    public FileFolderEvent(string uniqueID, string[] paths, bool isMultiple, bool isFolder, bool isWrite)
    {
        UniqueID = uniqueID;

        Paths = paths;
        
        IsMultiple = isMultiple;
        IsFolder = isFolder;
        IsWrite = isWrite;
    }

    public void Serialize(StringBuilder dst)
    {
        var stringCodec = LosslessStringification.Instance.StringCodec;

        dst.Append(Signature);
        dst.Append('?');

        // The flags are packed into one three-character field in the order multiple, folder,
        // write; for example 'tft' means several items, not a folder, and a write.
        dst.Append(IsMultiple ? TrueFlag : FalseFlag);
        dst.Append(IsFolder ? TrueFlag : FalseFlag);
        dst.Append(IsWrite ? TrueFlag : FalseFlag);

        dst.Append('?');
        dst.Append(Paths.Length.ToString());
        
        foreach (var path in Paths)
        {
            dst.Append('?');
            dst.Append(stringCodec.Convert(path));
        }

        dst.Append('?');
        dst.Append(UniqueID);
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;

        var flags = content[++index];

        if (flags.Length != 3)
            return null;
        
        // Any character other than 't' reads as false.
        var multiple = flags[0] == TrueFlag;
        var folder = flags[1] == TrueFlag;
        var write = flags[2] == TrueFlag; 

        if (content[++index]?.AsInt() is not {} count)
            return null;

        var stringCodec = LosslessStringification.Instance.StringCodec;

        var paths = new string[count];

        for (var i = 0; i < count; i++)
            paths[i] = stringCodec.ConvertBack(content[++index]);

        // The ID follows the last path, so the count decides which token is read as the ID.
        return new FileFolderEvent(content[++index], paths, multiple, folder, write);
    }
}
