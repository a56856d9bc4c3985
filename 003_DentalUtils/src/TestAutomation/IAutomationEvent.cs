/*
 * Events that serialize into a StringBuilder and deserialize from string parts, with the read
 * position passed by reference.
 */
using System.Text;

namespace Dental.Utils.TestAutomation
{
    public interface IAutomationEvent
    {
        void Serialize(StringBuilder dst);
        IAutomationEvent Deserialize(string[] content, ref int index);
    }
}
