/*
 * Captures the file paths of a drop as an automation event. Serialize writes the signature, the
 * path count and each path through the string codec, all separated by '?'. Deserialize checks the
 * signature, reads the count and then exactly that many encoded paths, leaving 'index' on the last
 * one it read.
 */
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Dental.Utils.Interaction;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Generated in the context of Drag'n'Drop where files (and in principle other things, too) are
/// dropped onto another control.
/// </summary>
public class DragNDropEvent : IAutomationEvent
{
    public const string Signature = "DND";

    public readonly string[] Paths;

    public DragNDropEvent(string[] paths)
    {
        Paths = paths;
    }

    public void Serialize(StringBuilder dst)
    {
        var stringCodec = LosslessStringification.Instance.StringCodec;

        dst.Append(Signature);
        dst.Append('?');
        dst.Append(Paths.Length.ToString());

        foreach (var path in Paths)
        {
            dst.Append('?');
            // The string codec writes each path as Base64, as 'default' when empty or as 'null'
            // when null, so two paths give a record such as DND?2?x?y.
            dst.Append(stringCodec.Convert(path));
        }
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;

        if (content[++index]?.AsInt() is not {} count)
            return null;

        var stringCodec = LosslessStringification.Instance.StringCodec;

        var paths = new string[count];

        for (var i = 0; i < count; i++)
            paths[i] = stringCodec.ConvertBack(content[++index]);

        return new DragNDropEvent(paths);
    }
}
