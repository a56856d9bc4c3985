/*
 * Loads an icon library by deserializing a XAML ResourceDictionary file through DataStorage into
 * IconLibrary. Each Path element becomes an IconPath holding its Data, Tag and x:Key attributes.
 */
using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Graphics;

public static class VectorGraphics
{
    public static async Task<IconLibrary> OpenIconLibrary(LTSFile file) => await DataStorage.DeserializeXMLData<IconLibrary>(file);
    
    public const string DEFAULT_EMPTY_PATH_DATA = "  ";
}

/// <summary>
/// The root element name and namespace must match the XAML presentation namespace exactly, or
/// XmlSerializer rejects the document as an IconLibrary.
/// </summary>
[XmlRoot(ElementName = "ResourceDictionary", Namespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation")]
public class IconLibrary
{
    [XmlElement(ElementName = "Path")] 
    public List<IconPath> Paths
    {
        get => _paths;
        set => _paths = value;
    }
    
    /// <summary>
    /// Starts empty, so a document with no Path elements yields an empty list rather than null.
    /// </summary>
    private List<IconPath> _paths = [];
}

public class IconPath
{
    private const string pXaml = "http://schemas.microsoft.com/winfx/2006/xaml";
    
    [XmlAttribute(AttributeName = "Data")]
    public string Data
    {
        get => _data;
        set => _data = value;
    }

    [XmlAttribute(AttributeName = "Tag")] 
    public string Tag
    {
        get => _tag;
        set => _tag = value;
    }

    /// <summary>
    /// Key is read from the XAML namespace, meaning the x:Key attribute rather than a plain Key
    /// attribute.
    /// </summary>
    [XmlAttribute("Key", Namespace = pXaml)]
    public string Key
    {
        get => _key;
        set => _key = value;
    }
    
    private string _data = string.Empty;
    private string _tag = string.Empty;
    private string _key = string.Empty;
}
