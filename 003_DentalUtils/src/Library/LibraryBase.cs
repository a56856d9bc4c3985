/*
 * Base shape shared by every XML-deserialized library: display and warranty text plus three
 * package-name lists read from repeated elements. PathFolder and Key are not in the XML; the
 * loader fills them in after deserialization, and only then calls Load.
 */
using Dental.Utils.Core.IO;
using System.Xml.Serialization;

namespace Dental.Utils.Library;

[XmlRoot(ElementName = "Library")]
public class LibraryBase
{
    [XmlElement("DisplayInformation")]
    public string DisplayInformation { get; set; }

    [XmlElement("WarrantyInformation")]
    public string WarrantyInformation { get; set; }

    [XmlElement("AutoInstallPackage")]
    public List<string> PackagesToAutoInstall
    {
        get => _packagesToAutoInstall;
        // The setter keeps the same readonly list instance and replaces its contents with the
        // given items.
        set
        {
            _packagesToAutoInstall.Clear();
            _packagesToAutoInstall.AddRange(value);
        }
    }

    [XmlElement("RequiredPackage")]
    public List<string> RequiredPackages
    {
        get => _requiredPackages;
        set
        {
            _requiredPackages.Clear();
            _requiredPackages.AddRange(value);
        }
    }

    [XmlElement("SchemePackage")]
    public List<string> SchemePackages
    {
        get => _schemePackages;
        set
        {
            _schemePackages.Clear();
            _schemePackages.AddRange(value);
        }
    }

    [XmlIgnore]
    public LTSFolder PathFolder { get; set; }

    [XmlIgnore]
    public string Key { get; set; }

    readonly List<string> _packagesToAutoInstall = new List<string>();
    readonly List<string> _requiredPackages = new List<string>();
    readonly List<string> _schemePackages = new List<string>();

    /// <summary>
    /// The base hook does nothing and completes at once; subclasses override it to load further
    /// files.
    /// </summary>
    public virtual Task Load() => Task.FromResult(true);
}
