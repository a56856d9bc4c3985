using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Dental.Utils.Core;
using Dental.Utils.LibraryReaders;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     List of gingiva template entries read from the <c>Library.xml</c> file of the corresponding
    ///     gingiva template. 
    ///   </para>
    /// </summary>
    [XmlRoot("GingivaTemplatesLibraryEntry")]
    public class GingivaTemplates : LibraryItems<GingivaTemplate>
    {
        #region Properties

        /// <inheritdoc />
        public override List<GingivaTemplate> AllItems { get; set; } = new List<GingivaTemplate>();

        #endregion
    }
}
