/*
 * Groups one platform library position with its list of platform components and maps them to XML:
 * the position becomes a Position element, and the components become Component items inside a
 * Components element.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Managing;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Dental.CAD.Logic.PrSt
{
    public class Batch
    {
        [XmlElement("Position", typeof(PlatformLibraryPosition), IsNullable = false)]
        public PlatformLibraryPosition Position { get; set; }

        [XmlArray("Components")]
        [XmlArrayItem("Component", typeof(PlatformComponent))]
        public List<PlatformComponent> Components { get; set; } = [];
    }
}
