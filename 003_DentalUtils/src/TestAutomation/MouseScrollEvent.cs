/*
 * Records a scroll with its delta, pointer position and modifier keys as an automation event, with
 * no ID. Serialize writes the signature, three modifier flags, the delta and the X and Y
 * coordinates, separated by '?'. Deserialize reads the same five fields back and returns null on a
 * wrong signature, on a flag field that is not exactly three long, or on a delta that does not
 * parse as an int.
 */
using System.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Dental.Utils.TestAutomation;
/// <summary>
/// Generated for every mouse scroll event that gets activated in the context of automatic testing.
/// </summary>
public class MouseScrollEvent : IAutomationEvent
{
    public const string Signature = "MSE";

    public const char TrueFlag = 't';
    public const char FalseFlag = 'f';

    public readonly bool Alt;
    public readonly bool Ctrl;
    public readonly bool Shift;

    public readonly int Delta;

    public readonly double X;
    public readonly double Y;

    public MouseScrollEvent(double x, double y, int delta, bool ctrl, bool shift, bool alt)
    {
        X = x;
        Y = y;
        Delta = delta;

        Ctrl = ctrl;
        Shift = shift;
        Alt = alt;
    }
    
    public void Serialize(StringBuilder dst)
    {
        // Coordinates go through the shared double codec, which writes them with ToHexString and
        // reads them with AsHexDouble, falling back to 0 when parsing fails.
        var ds = LosslessStringification.Instance.DoubleCodec;

        dst.Append(Signature);
        dst.Append('?');

        // The flag order is Ctrl, Shift, Alt; for example 'ftt' means Shift and Alt were held.
        dst.Append(Ctrl ? TrueFlag : FalseFlag);
        dst.Append(Shift ? TrueFlag : FalseFlag);
        dst.Append(Alt ? TrueFlag : FalseFlag);

        dst.Append('?');
        dst.Append(Delta.ToString());

        dst.Append('?');
        dst.Append(ds.Convert(X));

        dst.Append('?');
        dst.Append(ds.Convert(Y));
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        var ds = LosslessStringification.Instance.DoubleCodec;

        if (content[index] != Signature)
            return null;

        var flags = content[++index];
        
        if (flags.Length != 3)
            return null;
        
        var ctrl = flags[0] == TrueFlag;
        var shift = flags[1] == TrueFlag; 
        var alt = flags[2] == TrueFlag;

        if (content[++index].AsInt() is not {} delta)
            return null;

        var x = ds.ConvertBack(content[++index]);
        var y = ds.ConvertBack(content[++index]);

        return new MouseScrollEvent(x, y, delta, ctrl, shift, alt);
    }
}
