using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// A dependent determines the available options for all other fields and is considered mandatory.
    /// </summary>
    public interface IDependentField
    {
        /// <summary>
        /// Implementers only expose their identity and description here, and nothing is settable.
        /// </summary>
        string ShortName { get; }
        string Description { get; }
        string TypeName { get; }
    }
}
