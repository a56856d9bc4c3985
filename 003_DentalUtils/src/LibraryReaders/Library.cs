/*
 * Abstract base for library configurations read from XML. The element-mapped properties come from
 * the file, while the folder, version and licensed module name are marked XmlIgnore and are filled
 * in after loading. Subclasses define how another library's entries are merged in.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.LibraryReaders
{
    public abstract class Library
    {
        private readonly List<string> _packagesToAutoInstall = new();
        private LTSFolder _libraryFolder;
        private bool _supportsLocalCache;

        [XmlIgnore] private System.Version _version;
        [XmlIgnore] private string _licensedModuleName;

        public abstract void AddLibraryEntries(Library entriesToAdd);

        [XmlIgnore]
        public LTSFolder LibraryFolder 
        {
            get => _libraryFolder;
            set => _libraryFolder = value;
        }

        [XmlElement(nameof(SupportsLocalCache))]
        public bool SupportsLocalCache
        {
            get => _supportsLocalCache;
            set => _supportsLocalCache = value;
        }

        /// <summary>
        /// Serialized as repeated AutoInstallPackage elements; the setter keeps the same list
        /// instance and replaces its contents, so callers holding the list see the new values.
        /// </summary>
        [XmlElement("AutoInstallPackage")]
        public List<string> PackagesToAutoInstall
        {
            get => _packagesToAutoInstall;
            set
            {
                _packagesToAutoInstall.Clear();
                _packagesToAutoInstall.AddRange(value);
            }
        }
        [XmlIgnore]
        public System.Version Version 
        {
            get => _version;
            // A null assignment keeps the previous version rather than clearing it.
            set => _version = value ?? _version;
        }

        [XmlIgnore]
        public string LicensedModuleName 
        {
            get => _licensedModuleName;
            set => _licensedModuleName = value;
        }
    }
}
