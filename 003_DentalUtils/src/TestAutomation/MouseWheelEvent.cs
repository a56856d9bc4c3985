/*
 * Records a mouse wheel turn with its delta, modifier keys and an ID as an automation event.
 * Serialize writes the signature, three modifier flags, the delta as a decimal integer and the ID,
 * separated by '?'. Deserialize reads them back in that order and leaves 'index' on the ID.
 */
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Generated for every mouse wheel event that gets activated in the context of automatic testing.
/// </summary>
public class MouseWheelEvent : IAutomationEvent
{
    public const string Signature = "MWE";

    public const char TrueFlag = 't';
    public const char FalseFlag = 'f';

    public readonly bool Alt;
    public readonly bool Ctrl;

    public readonly int Delta;

    public readonly bool Shift;
    public readonly string UniqueID;

    public MouseWheelEvent(string uniqueID, int delta, bool ctrl, bool shift, bool alt)
    {
        Delta = delta;
        Ctrl = ctrl;
        Shift = shift;
        Alt = alt;
        UniqueID = uniqueID;
    }
    
    public void Serialize(StringBuilder dst)
    {
        dst.Append(Signature);
        dst.Append('?');

        // The flags are Ctrl, Shift, Alt in that order, and any character other than 't' reads as
        // false.
        dst.Append(Ctrl ? TrueFlag : FalseFlag);
        dst.Append(Shift ? TrueFlag : FalseFlag);
        dst.Append(Alt ? TrueFlag : FalseFlag);

        dst.Append('?');
        dst.Append(Delta.ToString());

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
        
        var ctrl = flags[0] == TrueFlag;
        var shift = flags[1] == TrueFlag; 
        var alt = flags[2] == TrueFlag;

        // A delta that fails AsInt rejects the event, and by then 'index' has already moved past
        // the flag and delta fields.
        if (content[++index].AsInt() is not {} delta)
            return null;

        return new MouseWheelEvent(content[++index], delta, ctrl, shift, alt);
    }
}
