/*
 * Records a reply to a dialog as an automation event. Serialize writes the signature, answer,
 * payload and ID separated by '?', and Deserialize reads the same fields back in that order from a
 * token array, moving 'index' forward as it goes.
 */
using System.Text;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Popups;
using ContentDialogResult = Dental.Utils.Popups.ContentDialogResult;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Emitted by 'TestedContentDialog' when user replied to the dialog.
/// </summary>
public class DialogAnswer : IAutomationEvent
{
    public const string Signature = "DA";

    public readonly string UniqueID;
    public readonly ContentDialogResult Answer;
    public readonly string Payload;

    public DialogAnswer(string uniqueID, ContentDialogResult answer, string payload)
    {
        UniqueID = uniqueID;
        Answer = answer;
        Payload = payload;
    }

    public void Serialize(StringBuilder dst)
    {
        dst.Append(Signature);
        dst.Append('?');
        // The answer is stored by its enum name so that Deserialize can parse it back with AsEnum.
        dst.Append(Answer.ToString());
        dst.Append('?');
        dst.Append(Payload);
        dst.Append('?');
        dst.Append(UniqueID);
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;

        // A null or unparsable answer rejects the event after 'index' has already moved on.
        if (content[++index]?.AsEnum<ContentDialogResult>() is not {} answer)
            return null;

        var payLoad = content[++index];

        return new DialogAnswer(content[++index], answer, payLoad);
    }
}
