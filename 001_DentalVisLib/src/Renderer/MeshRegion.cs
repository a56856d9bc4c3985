using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Interaction;
using Vortice.Mathematics;
using System.Xml.Linq;

namespace Dental.VisLib.Renderer;

/// <summary>
/// A selectable Region in the Mesh which can be selected or not.
/// If it is selected, a mask MUST be present in order to show the results
/// which areas of the triangle are really selected
/// </summary>
internal class MeshRegion
{
    private const string XMLTitle = "Region";
    private const string NameElem = "Name";
    private const string IndicesElem = "Indices";

    public readonly Property<string> Name = new();
    public Color4 Color { get; set; } = Colors.White;
    private readonly HashSet<int> _indices = [];

    private bool _dirty;

    #region XML I/O
    /// <summary>
    /// Parse the XML representation of a MeshRegion
    /// </summary>
    public static MeshRegion? ParseXML(XElement e)
    {
        if (e.Name != XMLTitle) return null;
        XElement? ind = e.Element(IndicesElem);
        XElement? name = e.Element(NameElem);
        if (ind == null || name == null) return null;

        MeshRegion r = new();
        r.Name.Set(name.Value);
        OnToothObject? obj = OnToothObjects.Instance.Get(r.Name.Value);
        if(obj != null)
        {
            Windows.UI.Color c = obj.Color.ToColor().GetValueOrDefault();
            r.Color = new Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }
                        

        // Entries that fail to parse become index 0 instead of being dropped, and duplicates
        // collapse in the set. An empty Indices element gives an empty region.
        IEnumerable<int> rank = ind.Value.Split(';', StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.AsInt() ?? 0);
        r._indices.UnionWith(rank);
        // Marked dirty so the first buffer request builds from the loaded indices.
        r._dirty = true;
        return r;
    }
    /// <summary>
    /// Writes the given region as a XML representation
    /// </summary>
    public XElement GenerateXML()
    {
        XElement e = new(XMLTitle);
        e.SetElementValue(NameElem, Name.Value);
        // HashSet order is not guaranteed, so the written order may differ from the order that was
        // read or set.
        e.SetElementValue(IndicesElem, string.Join(';', 
            _indices.Select(i => i.ToString())
        ));
        return e;
    }
    #endregion


    #region Basic Information
    /// <summary>
    /// Returns the data as an array
    /// </summary>
    public int[] ToArray() => [.. _indices];
    #endregion

    #region Custom Buffers
    private readonly SafeDisposedHandle<DX_Buffer_Index> _custom = new();
    public void Cleanup() => _custom.Value = null; // Dispose supported

    /// <summary>
    /// Generates (if not already done) the override index buffer
    /// </summary>
    public DX_Buffer_Index? GenerateAndGetCustomIndexBuffer(DX_Context ctx, int[] indices)
    {
        // A dirty region always rebuilds, even if a buffer already exists.
        if (_dirty) // Need regeneration
        {
            _dirty = false;
            _custom.Value = null; // Overrides the old with a new
        }
        else if (!_custom.IsNull()) return _custom.Value; // nothing to do

        List<int> neo = [];
        // Keeps only triangles whose three vertices are all in the region. With region {4,5},
        // triangle (4,5,9) is dropped. The input length must be a multiple of three.
        for (int i = 0; i < indices.Length; i += 3)
        {
            int a = indices[i];
            if (!_indices.Contains(a)) continue;
            int b = indices[i + 1];
            if (!_indices.Contains(b)) continue;
            int c = indices[i + 2];
            if (!_indices.Contains(c)) continue;
            neo.Add(a); neo.Add(b); neo.Add(c);
        }
        // When no triangle qualifies, null is stored. The next call then rebuilds again even
        // though the region is not dirty.
        if (!neo.Any())
        {
            _custom.Value = null; // Overrides the old with a new
            return null;
        }

        // Upload
        DX_Buffer_Index res = new(ctx, [.. neo]);
        _custom.Value = res;
        return res;
    }
    #endregion

    #region Setter
    public void Set(IEnumerable<int> indices)
    {
        // The next buffer request regenerates from the new set.
        _dirty = true;
        _indices.Clear();
        _indices.UnionWith(indices);
    }
    #endregion

    #region Indicator
    public bool IsEmpty() => !_indices.Any();
    #endregion
}
