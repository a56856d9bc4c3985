/*
 * Base for application configuration entries read from XML. It maps the Id, DisplayInformation,
 * FileExtension and TemplateFile elements onto properties, and reads the named template file's
 * text from the library folder.
 */
using System.Xml.Serialization;

using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.Utils.LibraryReaders.Items
{
    public abstract class Appconfig : Library
    {
        private string _templateFile = string.Empty;

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElement("FileExtension")]
        public string FileExtension { get; set; }

        [XmlElement("TemplateFile")]
        public string TemplateFile
		{
			get
			{
                return _templateFile;
			}
			set
			{
                _templateFile = value;
			}
        }

        /// <summary>
        /// Reads the text of TemplateFile from LibraryFolder through DataStorage.
        /// </summary>
        public async Task<string> GetTemplateFileContent(LTSFolder folder)
		{
            return await DataStorage.ReadTextFileAsync(LibraryFolder, TemplateFile, false, true);
        }
    }
}
