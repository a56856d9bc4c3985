/*
 * Holds a named 3D vector with a display color and converts it to and from an XML element with
 * Name, X, Y and Z children. ParseXML returns null for a wrong tag or any missing child, takes the
 * color from the OnToothObjects entry matching the name (white if none), and reads each coordinate
 * with 0 as the fallback. GenerateXML writes back the name and the stored vector, which Set
 * replaces and Vector returns.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP.Interaction;
using Vortice.Mathematics;
using System.Numerics;
using System.Xml.Linq;

namespace Dental.VisLib.Renderer;

/// <summary>
/// A named vector attached to the Mesh
/// </summary>
internal class MeshVector
{
    private const string XMLTitle = "Vector";
    private const string NameElem = "Name";
    private const string XElem = "X";
    private const string YElem = "Y";
    private const string ZElem = "Z";
    private Vector3 _vector = default;

    public readonly Property<string> Name = new();
    public Color4 Color { get; set; } = Colors.White;

    #region XML I/O
    /// <summary>
    /// Parse the XML representation of a MeshVector
    /// </summary>
    public static MeshVector? ParseXML(XElement e)
    {
        // A foreign element gives null instead of an exception, so callers can skip it.
        if (e.Name != XMLTitle) return null;
        XElement? x = e.Element(XElem);
        XElement? y = e.Element(YElem);
        XElement? z = e.Element(ZElem);
        XElement? name = e.Element(NameElem);
        if (x == null || y == null || z == null || name == null) return null;

        MeshVector r = new();
        r.Name.Set(name.Value);
        OnToothObject? obj = OnToothObjects.Instance.Get(r.Name.Value);
        if (obj != null)
        {
            // If ToColor yields no value, the default Windows.UI.Color has every channel at 0, so
            // the vector becomes fully transparent black.
            Windows.UI.Color c = obj.Color.ToColor().GetValueOrDefault();
            // Maps byte channels 0–255 to 0–1, e.g. R = 128 gives about 0.502.
            r.Color = new Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }

        // A coordinate that AsFileFloat cannot read becomes 0 rather than rejecting the element.
        r._vector = new Vector3(x.Value.AsFileFloat() ?? 0, 
            y.Value.AsFileFloat() ?? 0, 
            z.Value.AsFileFloat() ?? 0);
        return r;
    }
    /// <summary>
    /// Writes the given vector as a XML representation
    /// </summary>
    public XElement GenerateXML()
    {
        XElement e = new(XMLTitle);
        e.SetElementValue(NameElem, Name.Value);
        // XElement formats a float value with XmlConvert, so the text does not depend on the
        // current culture.
        e.SetElementValue(XElem, _vector.X);
        e.SetElementValue(YElem, _vector.Y);
        e.SetElementValue(ZElem, _vector.Z);
        return e;
    }
    #endregion

    public Vector3 Vector() => _vector;
    #region Setter
    public void Set(Vector3 v) => _vector = v;
    #endregion
}
