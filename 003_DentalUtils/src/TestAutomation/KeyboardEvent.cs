/*
 * Records a key press or release together with its modifier state as an automation event.
 * Serialize writes the signature, a four-character flag field, the key name and the ID, separated
 * by '?'. Deserialize reads them back in that order and returns null on a wrong signature, on a
 * flag field that is not exactly four long, or on an unknown key name.
 */
using System.Text;
using Windows.UI.Core;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Generated for every keyboard event that gets activated in the context of automatic testing.
/// </summary>
public class KeyboardEvent : IAutomationEvent
{
    public const string Signature = "KE";

    public const char TrueFlag = 't';
    public const char FalseFlag = 'f';

    public readonly bool Alt;
    public readonly bool Ctrl;

    public readonly VirtualKey Key;

    public readonly bool Shift;

    public readonly bool UpOrDown;
    public readonly string UniqueID;

    public KeyboardEvent(string uniqueID, bool upOrDown, VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        UpOrDown = upOrDown;
        Key = key;
        Ctrl = ctrl;
        Shift = shift;
        Alt = alt;
        UniqueID = uniqueID;
    }
    
    public void Serialize(StringBuilder dst)
    {
        dst.Append(Signature);
        dst.Append('?');

        // The flag order is up-or-down, Ctrl, Shift, Alt, which differs from the constructor's
        // parameter order; for example 'tftf' sets UpOrDown and Shift.
        dst.Append(UpOrDown ? TrueFlag : FalseFlag);
        dst.Append(Ctrl ? TrueFlag : FalseFlag);
        dst.Append(Shift ? TrueFlag : FalseFlag);
        dst.Append(Alt ? TrueFlag : FalseFlag);
        dst.Append('?');

        // The key is stored by its enum name so that AsEnum can parse it back.
        dst.Append(Key.ToString());

        dst.Append('?');
        dst.Append(UniqueID);
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;
        
        var flags = content[++index];

        if (flags.Length != 4)
            return null;
        
        var upOrDown = flags[0] == TrueFlag;
        var ctrl = flags[1] == TrueFlag;
        var shift = flags[2] == TrueFlag; 
        var alt = flags[3] == TrueFlag;
        
        if (content[++index].AsEnum<VirtualKey>() is not {} key)
            return null;

        return new KeyboardEvent(content[++index], upOrDown, key, ctrl, shift, alt);
    }
}
