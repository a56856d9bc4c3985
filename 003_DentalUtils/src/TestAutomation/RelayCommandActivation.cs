/*
 * Records a fired command with its ID and parameter; unlike the other events, Serialize writes the
 * ID before the parameter, and Deserialize reads them in that same order.
 */
using System.Text;
namespace Dental.Utils.TestAutomation;
/// <summary>
/// Generated when the Xaml 'Command' property is fired. That is convenient to validate automatic testing.
/// </summary>
public class RelayCommandActivation : IAutomationEvent
{
    public const string Signature = "RC";

    public readonly string ActivationParameter;
    public readonly string UniqueID;

    public RelayCommandActivation(string uniqueID, string activationParameter)
    {
        UniqueID = uniqueID;
        ActivationParameter = activationParameter;
    }

    public void Serialize(StringBuilder dst)
    {
        dst.Append(Signature);
        dst.Append('?');

        dst.Append(UniqueID);

        dst.Append('?');
        // A null parameter is written as empty, so after Deserialize it comes back as an empty
        // string, not null.
        dst.Append(ActivationParameter ?? string.Empty);
    }

    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;

        var uniqueID = content[++index];
        var signal = content[++index];

        return new RelayCommandActivation(uniqueID, signal);
    }
}
