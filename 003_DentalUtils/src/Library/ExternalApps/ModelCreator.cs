using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ModelCreatorLibrary.xml
    /// </summary>
    public class ModelCreator : ExternalAppBase
    {
    }
}
