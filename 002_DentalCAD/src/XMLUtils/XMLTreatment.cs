/*
 * Defines XML-serializable shapes for dental project files and module configuration, plus two
 * static readers that turn them into objects. XMLDentalReader deserializes a project file into
 * XMLTreatment through DataStorage and copies the teeth found under Treatment/Teeth/Tooth into a
 * list. XMLModuleReader finds the entry in App.Current.ModuleConfiguration whose Shortcut matches
 * the app mode, then deserializes the embedded resource named by that entry's ModuleFilename. Both
 * public loaders catch every exception and return an empty list or a freshly constructed module
 * instead of throwing.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;


namespace Dental.CAD.XMLUtils
{
    [XmlRoot("XMLDemoProject")]
    public class XMLDemoProject
    {
        //General
        [XmlElement("IsImpression")]
        public bool IsImpression
        {
            set;
            get;
        }

        [XmlElement("IsRegistered")]
        public bool IsRegistered
        {
            set;
            get;
        }

        [XmlElement("Antagonist")]
        public string Antagonist
        {
            set;
            get;
        }

        [XmlElement("BDKey")]
        public string BDKey
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Provides simple methods for reading from XML
    /// </summary>
    public class XMLDentalReader
    {
        /// <summary>
        /// Reads the teeth from a project file
        /// </summary>
        /// <param name="file">File to be read</param>
        /// <returns>If the XML document could be read, returns its teeth, otherwise an empty list.</returns>
        public static async System.Threading.Tasks.Task<List<XMLTooth>> LoadFromXmlAsync<T>(LTSFile file)
        {
            // The list is created before the try, so a missing file, a parse error or an absent
            // Teeth element all produce an empty list rather than an exception.
            var templateList = new List<XMLTooth>();
            try
            {
                var data = await ReadFromDentalProjectFile<XMLTreatment>(file);
                if (data == null)
                {
                    return templateList;
                }
                // If the Teeth element or its Tooth list is missing, this dereference throws, and
                // the catch returns the still-empty list.
                foreach (var tooth in data.Teeth.ListOfTeeth)
                {
                    templateList.Add(tooth);
                }                
            }
            catch { }

            return templateList;
        }

        private static async System.Threading.Tasks.Task<XMLTreatment> ReadFromDentalProjectFile<T>(LTSFile file)
        {
            // A null file returns null without calling DataStorage, and the caller reads that as
            // "no teeth".
            return (file != null) ? await DataStorage.DeserializeXMLData<XMLTreatment>(file) : null;
        }
    }

    [XmlRoot("ModuleConfiguration")]
    public class XMLModuleConfiguration
    {
        [XmlElement("DisplayInformation")]
        public string DisplayInformation
        {
            set;
            get;
        }

        [XmlElement("ModuleFilename")]
        public string ModuleFilename
        {
            set;
            get;
        }

        [XmlElement("Shortcut")]
        public string Shortcut
        {
            set;
            get;
        }

        /// <summary>
        /// Selectable has no XmlElement attribute, so XmlSerializer maps it by its property name
        /// and writes the enum member name as text.
        /// </summary>
        public enum ESelectable
        {
            True = 0,
            False = 1,
            Debug = 2
        }

        public ESelectable Selectable
        {
            set;
            get;
        }

        [XmlElement("RequiredLibraries")]
        public Dental.Utils.XMLUtils.XMLRequiredLibraries RequiredLibraries
        {
            set;
            get;
        }
    }

    [XmlRoot("ModuleEntry")]
    public class XMLModuleConfigurations
    {
        /// <summary>
        /// XmlElement on a list makes each ModuleConfiguration element a direct child of
        /// ModuleEntry, with no wrapping element.
        /// </summary>
        [XmlElement("ModuleConfiguration")]
        public List<XMLModuleConfiguration> ModuleConfigurations
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Provides simple methods for reading from XML
    /// </summary>
    public class XMLModuleReader
    {
        /// <summary>
        /// Reads the module XML for the given app mode
        /// </summary>
        /// <param name="appmode">App mode whose module is read</param>
        /// <returns>If the XML document could be read, returns a XML module, otherwise an empty module.</returns>
        public static VisLib.XMLUtils.XMLModule LoadFromXml<T>(Utils.Core.EAppMode appmode)
        {
            var module = new VisLib.XMLUtils.XMLModule();
            try
            {
                System.Reflection.Assembly asm = App.Current.GetType().GetTypeInfo().Assembly;
                using var xmlStream = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig.config.xml");
                // Without a loaded configuration, the default module created above is returned.
                if (App.Current.ModuleConfiguration != null)
                {
                    // The Shortcut must equal the enum member name of appmode exactly; First
                    // throws when nothing matches, and the catch then returns the default module.
                    var entry = App.Current.ModuleConfiguration.ModuleConfigurations.First(o => o.Shortcut == appmode.ToString());
                    // If no resource has this name, the stream is null and deserialization fails
                    // inside the try.
                    using var xmlModuleStream = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig." + entry.ModuleFilename);
                    module = ReadModule(xmlModuleStream);
                }
            }
            catch { }

            return module;
        }

        public static VisLib.XMLUtils.XMLModule ReadModule(System.IO.Stream stream)
        {
            // ReadModule has no catch of its own, so a malformed stream throws to its caller.
            var serializer = typeof(VisLib.XMLUtils.XMLModule).GetXmlSerializer();
            var module = (VisLib.XMLUtils.XMLModule)serializer.Deserialize(stream);
            return module;
        }
    }

    [XmlRoot("Teeth")]
    public class XMLTeeth
    {
        [XmlElement("Tooth")]
        public List<XMLTooth> ListOfTeeth
        {
            set;
            get;
        }
    }

    [XmlRoot("Tooth")]
    public class XMLTooth
    {
        /// <summary>
        /// A byte holds only 0 to 255, so a larger Number makes deserialization fail and
        /// LoadFromXmlAsync returns an empty list.
        /// </summary>
        [XmlElement("Number")]
        public byte ToothNumber 
        { 
            set; 
            get; 
        }

        /// <summary>
        /// The file must use the element name ScanAbutmentScan; an element named IsAbutment would
        /// be ignored and leave the value false.
        /// </summary>
        [XmlElement("ScanAbutmentScan")]
        public bool IsAbutment
        {
            set;
            get;
        }
    }

    [XmlRoot("Treatment")]
    public class XMLTreatment
    {
        /// <summary>
        /// Teeth of the treatment
        /// </summary>
        [XmlElement("Teeth")]
        public XMLTeeth Teeth
        {
            set;
            get;
        }
    }
}
