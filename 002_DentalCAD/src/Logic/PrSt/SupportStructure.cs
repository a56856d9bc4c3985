/*
 * Data types for print supports. Curve, point and platform descriptions are serialised with
 * Json.NET. Preset classes compare and hash by value, and two singleton managers persist them to
 * JSON files and forward every patch to PrintStudioCore. A structure preset copies its generation
 * settings into a SupportStructuresRequest through ApplyToRequest. The request then supplies
 * hashes for change detection and lookups into a per-index attribute map. Platforms derive their
 * footprint and height from the preset found by name, combined with vertex positions, generated
 * supports or raft instances.
 */
using System.Numerics;
using Dental.Utils.Managing;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Core.Algorithm;
using Dental.VisLibPP.Renderers.Primitive;
using static Dental.VisLibPP.Extensions;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using System.Collections.Generic;
using Dental.VisLib.Core;
using Dental.Utils;
using System;
using Vortice.Mathematics;
using AlgorithmHashCode = Dental.VisLibPP.Core.Algorithm.HashCode;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// Immutable snapshot of one support: two endpoints, its surface placement (Index, U, V, Tip) and
/// rendering settings.
/// </summary>
public struct SupportBackup
{
    public readonly Vector4 Pt1;
    public readonly Vector4 Pt2;

    public readonly int Index;
    public readonly float U;
    public readonly float V;
    public readonly float Tip;

    public readonly int MaterialID;
    public readonly int RendererID;
    public readonly float ZBias;
    public readonly float YShrink;

    public SupportBackup(Vector4 pt1, Vector4 pt2, int index, float u, float v, float tip, int materialID,
                         int rendererID, float zBias, float yShrink)
    {
        Pt1        = pt1;
        Pt2        = pt2;
        Index      = index;
        U          = u;
        V          = v;
        Tip        = tip;
        MaterialID = materialID;
        RendererID = rendererID;
        ZBias      = zBias;
        YShrink    = yShrink;
    }

    /// <summary>
    /// Used when there is no surface placement: Index is -1 and U, V and Tip are zero.
    /// </summary>
    public SupportBackup(Vector4 pt1, Vector4 pt2, int materialID, int rendererID, float zBias, float yShrink)
    {
        Pt1        = pt1;
        Pt2        = pt2;
        Index      = -1;
        U          = 0;
        V          = 0;
        Tip        = 0;
        MaterialID = materialID;
        RendererID = rendererID;
        ZBias      = zBias;
        YShrink    = yShrink;
    }
}

public class SupportCurve
{
    [JsonProperty]
    public readonly List<Vector3> Points;

    [JsonProperty]
    public string Preset;

    [JsonProperty]
    public float SamplingRate;

    [JsonProperty]
    public bool Closed;

    /// <summary>
    /// Points starts as an empty list, so it is never null after deserialisation.
    /// </summary>
    [JsonConstructor]
    public SupportCurve()
    {
        Points = [];
    }

    public SupportCurve(float sr, IEnumerable<Vector3> pts, bool closed, string preset)
    {
        SamplingRate = sr;
        // Copies the sequence, so later changes to the caller's collection don't reach this curve.
        Points       = new List<Vector3>(pts);
        Preset       = preset;
        Closed       = closed;
    }

    public void Clear() => Points.Clear();

    /// <summary>
    /// Builds a new curve and leaves this one unchanged; m is passed by reference but is never
    /// written. A translation by (0,0,5) moves every point up by 5 and keeps rate, closed flag and
    /// preset.
    /// </summary>
    public SupportCurve Transform(ref Matrix4x4 m)
    {
        List<Vector3> points = new(Points.Count);
        foreach (Vector3 p in Points)
        {
            points.Add(Vector3.Transform(p, m));
        }

        return new SupportCurve(SamplingRate, points, Closed, Preset);
    }
}

public class SupportPlatform
{
    [JsonProperty]
    public readonly PropertyA<int> IndicesEx = new(PropertyExtensions.NonNullArrayProperty<int>()) { IsExternallyStored = true };

    /// <summary>
    /// Write-only, so JSON input carrying an "Indices" list still fills IndicesEx. A null or empty
    /// list is ignored and the current value is kept.
    /// </summary>
    [JsonProperty]
    public List<int> Indices
    {
        set
        {
            int[] values = value?.ToArray() ?? [];
            if (values.Length != 0)
                IndicesEx.Set(values);
        }
    }

    [JsonProperty]
    public string Preset = null;

    [JsonConstructor]
    public SupportPlatform()
    {
    }

    public SupportPlatform(IEnumerable<int> indices, string preset)
    {
        IndicesEx = new PropertyA<int>(PropertyExtensions.NonNullArrayProperty(indices)) { IsExternallyStored = true };
        Preset    = preset;
    }

    public void Clear()
    {
        IndicesEx.Set(null);
    }

    /// <summary>
    /// Starts from the box of the vertex positions named by IndicesEx, then adjusts it by the
    /// preset's kind; an unknown preset returns that plain box. Round, Narrow and Crossbar discard
    /// it and build a new box from the matching supports, with z set to 0 and a size term in the
    /// fourth component.
    /// </summary>
    public QuickBoundingBox GetBoundingBox(Vertex[] vs, List<SupportStructure> supports,
                                           RaftType6Renderer raftType6s)
    {
        Vector3[] points = IndicesEx.Value.Select(i => vs[i].Position).ToArray();
        QuickBoundingBox result = new(points);
        var preset = SupportPlatformPresetManager.Instance.Get(Preset);
        if (preset is null)
            return result;
        switch (preset.Kind)
        {
            case ESupportPlatform.Solid:
                // Solid just grows the box by the preset margin.
                result = result.Enlarge(preset.Margin);
                break;
            case ESupportPlatform.Type6:
                // Grows by the largest of margin, distance and wall; for example, margin 1,
                // distance 3 and wall 2 enlarge it by 3.
                result = result.Enlarge(Math.Max(preset.Margin, Math.Max(preset.Distance, preset.Wall)));
                if (raftType6s is not null)
                {
                    var arrayMap = raftType6s.InstanceMap;
                    List<Vector3> extraPoints = [];
                    var rod = raftType6s.ROData;
                    // InstanceMap and ROData are read at the same index, so they must list raft
                    // instances in the same order. Only instances mapped to this platform add
                    // their position, flattened to z = 0.
                    for (int i = 0; i < arrayMap.Count; ++i)
                        if (arrayMap.ElementAt(i) == this)
                        {
                            var posAndRot = rod.ElementAt(i);
                            extraPoints.Add(new Vector3(posAndRot.Item1.X, posAndRot.Item1.Y, 0));
                        }

                    // Combines the enlarged box with the box of the raft instance points.
                    result = new QuickBoundingBox(result, new QuickBoundingBox(extraPoints));
                }

                break;
            case ESupportPlatform.Round:
            case ESupportPlatform.Narrow:
            case ESupportPlatform.Crossbar:
            {
                // Only supports whose Index appears in this platform's index set contribute. If
                // none match, the box is built from an empty sequence.
                SupportStructure[] selectedSupports = supports.Where(support => IndicesEx.Value.Contains(support.Index))
                                                              .ToArray();
                switch (preset.Kind)
                {
                    case ESupportPlatform.Narrow:
                        result = new QuickBoundingBox(
                            selectedSupports.Select(s => new Vector4(s.Position.XY0(), s.Radius * preset.Scale / 33 * 2)));
                        break;
                    case ESupportPlatform.Round:
                        result = new QuickBoundingBox(
                            selectedSupports.Select(s => new Vector4(s.Position.XY0(), s.Radius * preset.Scale / 100)));
                        break;
                    case ESupportPlatform.Crossbar:
                        result = new QuickBoundingBox(
                            selectedSupports.Select(
                                s => new Vector4(s.Position.XY0(), s.Radius + preset.Wall)));
                        break;
                }

                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns -1 when the preset name is unknown or the kind is not listed.
    /// </summary>
    public float GetHeight()
    {
        var preset = SupportPlatformPresetManager.Instance.Get(Preset);
        if (preset is null)
            return -1;
        switch (preset.Kind)
        {
            case ESupportPlatform.Solid:
            case ESupportPlatform.Round:
            case ESupportPlatform.Narrow:
            case ESupportPlatform.Crossbar:
                return preset.Thickness;
            case ESupportPlatform.Type6:
                float ret = preset.Thickness;
                // Type6 returns the larger of the thickness and the dish thickness scale/100 *
                // thickness. With thickness 2 and scale 150 the dish is 3, so the result is 3;
                // with scale 50 the dish is 1, so the result is 2.
                float dishThickness = (preset.Scale / 100) * preset.Thickness;
                ret           = Math.Max(ret, dishThickness);
                return ret;
        }

        return -1;
    }
}

[Singleton]
public class SupportPlatformPresetManager : DataManager<SupportPlatformPreset>
{
    /// <summary>
    /// The constructor is private; the only instance is created by Nested on first access to
    /// Instance, and presets are stored in "platforms.json".
    /// </summary>
    SupportPlatformPresetManager() : base("platforms.json")
    {
    }

    public static SupportPlatformPresetManager Instance => Nested.SingletonInstance;

    class Nested
    {
        internal static readonly SupportPlatformPresetManager SingletonInstance = new();
    }

    /// <summary>
    /// There are three cases. If the new preset is built in, the old one is deleted and the new one
    /// is not added. If the old one is neither built in nor locked, it is replaced in place, or
    /// left alone when both are the same object. Otherwise the old preset is built in or locked, so
    /// the new one is added beside it. PrintStudioCore is patched in every case, so items using the
    /// old preset can follow the change.
    /// </summary>
    public override async Task PatchAsync(SupportPlatformPreset old, SupportPlatformPreset @new)
    {
        if (@new.BuiltIn)
            await DeleteAsync(old);
        else if (!old.BuiltIn && !old.Locked)
        {
            if (!ReferenceEquals(old, @new)) await ReplaceAsync(old, @new);
        }
        else await AddAsync(@new);

        await PrintStudioCore.Instance.PatchAsync(old, @new);
    }
}

public class SupportPlatformPreset : SupportPlatformPresetBase, IEquatable<SupportPlatformPreset>
{
    [JsonConstructor]
    public SupportPlatformPreset() : this(string.Empty, false, false, (ESupportPlatform)(-1), 0, 0, 0, 0, 0)
    {
    }

    public SupportPlatformPreset(string name, bool builtIn, bool locked, ESupportPlatform kind, float distance,
                                 float margin, float wall, float thickness, float scale) : base(name, builtIn,
        locked, kind, distance, margin, wall, thickness, scale)
    {
    }

    /// <summary>
    /// Copy under a new name that is never built in and always locked.
    /// </summary>
    public SupportPlatformPreset Lock(string newName) =>
        new(newName, false, true, Kind, Distance, Margin, Wall, Thickness, Scale);

    public bool Equals(SupportPlatformPreset other)
    {
        if (other is null) return false;

        // && binds tighter than ||, so the same object returns true at once; otherwise all nine
        // fields must match. Floats are compared with Equals, so two NaN values count as equal.
        return ReferenceEquals(this, other) || Name == other.Name && BuiltIn == other.BuiltIn &&
                                             Locked == other.Locked && Kind.Equals(other.Kind) &&
                                             Distance.Equals(other.Distance) && Margin.Equals(other.Margin) &&
                                             Wall.Equals(other.Wall) && Thickness.Equals(other.Thickness) &&
                                             Scale.Equals(other.Scale);
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact-type check means an instance of a derived type never equals one of this type.
        if (obj.GetType() != GetType()) return false;
        return Equals((SupportPlatformPreset)obj);
    }

    public override int GetHashCode()
    {
        // The multiply-by-397 and xor steps may overflow; unchecked lets them wrap instead of
        // throwing. The hash covers the same fields as Equals, so equal presets hash alike.
        unchecked
        {
            int hashCode = Name is not null ? Name.GetHashCode() : 0;
            hashCode  = (hashCode * 397) ^ BuiltIn.GetHashCode();
            hashCode  = (hashCode * 397) ^ Locked.GetHashCode();
            hashCode  = (hashCode * 397) ^ Kind.GetHashCode();
            hashCode  = (hashCode * 397) ^ Distance.GetHashCode();
            hashCode  = (hashCode * 397) ^ Margin.GetHashCode();
            hashCode  = (hashCode * 397) ^ Wall.GetHashCode();
            hashCode  = (hashCode * 397) ^ Thickness.GetHashCode();
            hashCode  = (hashCode * 397) ^ Scale.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// The static object.Equals returns true for the same reference and false if only one side is
    /// null before calling the override, so both operators accept null.
    /// </summary>
    public static bool operator ==(SupportPlatformPreset left, SupportPlatformPreset right) => Equals(left, right);
    public static bool operator !=(SupportPlatformPreset left, SupportPlatformPreset right) => !Equals(left, right);
}

public class SupportPoint : IEquatable<SupportPoint>
{
    [JsonProperty]
    public bool IsStability;

    [JsonProperty]
    public Vector3 Position;

    [JsonProperty]
    public string Preset;

    /// <remarks>Does only copy scalar members.</remarks>
    public SupportPoint Copy() => new()
    {
        IsStability = IsStability,
        Position = Position,
        Preset = Preset
    };

    [JsonConstructor]
    public SupportPoint()
    {
    }

    public SupportPoint(Vector3 position, bool isStability, string preset)
    {
        Position    = position;
        IsStability = isStability;
        Preset      = preset;
    }

    public bool Equals(SupportPoint other)
    {
        if (other is null) return false;

        // Two points are equal when position, stability flag and preset name all match.
        return ReferenceEquals(this, other) || Position.Equals(other.Position) &&
                                             IsStability == other.IsStability && Preset == other.Preset;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((SupportPoint)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = Position.GetHashCode();
            hashCode = (hashCode * 397) ^ IsStability.GetHashCode();
            hashCode = (hashCode * 397) ^ (Preset is not null ? Preset.GetHashCode() : 0);
            return hashCode;
        }
    }

    public static bool operator ==(SupportPoint left, SupportPoint right) => Equals(left, right);
    public static bool operator !=(SupportPoint left, SupportPoint right) => !Equals(left, right);

    /// <summary>
    /// Returns a new point with the transformed position; the flag and preset name are carried
    /// over.
    /// </summary>
    public SupportPoint Transform(ref Matrix4x4 m) => new(Vector3.Transform(Position, m), IsStability, Preset);
}

/// <summary>
/// Immutable result of support generation. Index is matched against platform index sets in
/// GetBoundingBox, and Tree keeps the array reference it was given.
/// </summary>
public class SupportStructure
{
    public readonly Vector3 Position;

    public readonly float Radius;

    public readonly int Index;
    public readonly Vector3[] Tree;

    public SupportStructure(Vector3 position, float radius, int index, Vector3[] tree)
    {
        Position = position;
        Radius   = radius;
        Index    = index;
        Tree     = tree;
    }
}

public class SupportStructurePreset : SupportStructurePresetBase, IEquatable<SupportStructurePreset>
{
    [JsonIgnore]
    public readonly
        UIPropertyC<string> DisplayColor;

    [JsonIgnore]
    public readonly UIPropertyC<string> BackgroundColor;

    [JsonIgnore]
    public readonly bool IsHatching;

    [JsonConstructor]
    public SupportStructurePreset() : this(string.Empty, false, false, false, 0, 0, 0, 0, 0,
        true, 0, false, 0, 0, 0, 0, 0)
    {
    }

    public SupportStructurePreset(string name, bool builtIn, bool locked, bool isCurvePreset, float supportD,
                                  float supportMinD, float minDepth, float totalTipLength, float supportAngle,
                                  bool avoidMesh, uint supportMaxWeight, bool supportBase, float crossbarConnectR,
                                  float vertCrossbarDist, int arealDistributionMethod, float maxInclinationAngle,
                                  float distanceInMethod, bool isHatching = false) : base(name, builtIn,
        locked, isCurvePreset, supportD, supportMinD, minDepth, totalTipLength, supportAngle,
        avoidMesh, supportMaxWeight, supportBase, crossbarConnectR, vertCrossbarDist, arealDistributionMethod,
        maxInclinationAngle, distanceInMethod)
    {
        // Derived from the preset name through the style info mapping: it reads the
        // "Info:<mapping>:Default" style and prefers DiffuseFront, then Diffuse, then pure red
        // (1,0,0), as a hex string. These UI values are not serialised.
        DisplayColor = new UIPropertyC<string>(UID(nameof(DisplayColor)), UIAutoCompute.Get(StyleManager.Instance.InfoMappingUpdate, NameP,
            (_, name) =>
            {
                var sty = StyleManager.Instance["Info:" + StyleManager.Instance.GetInfoMapping(name) + ":Default"];
                return (sty?.DiffuseFront?.Color3 ?? sty?.Diffuse?.Color3 ?? new Color3(1f, 0f, 0f)).ToHexString();
            }));
        // Ignores the name and always reads the same fixed style colour.
        BackgroundColor = new UIPropertyC<string>(UID(nameof(BackgroundColor)), UIAutoCompute.Get(StyleManager.Instance.InfoMappingUpdate, NameP,
            (_, name) => StyleManager.Instance.GetColor("Builder:PrintItem:PreparationAreaBackground2").ToHexString()));
        IsHatching = isHatching;
    }

    /// <summary>
    /// Copies ten generation settings. The curve flag, areal distribution method, maximum
    /// inclination angle, distance-in-method and hatching flag are not part of the request.
    /// </summary>
    public void ApplyToRequest(SupportStructuresRequest req)
    {
        req.SupportD = SupportD;
        req.SupportMinD = SupportMinD;
        req.MinDepth = MinDepth;
        req.TotalTipLength = TotalTipLength;
        req.SupportAngle = SupportAngle;
        req.VerticalCrossbarDist = VerticalCrossbarDist;
        req.CrossbarConnectR = CrossbarConnectR;
        req.AvoidMesh = AvoidMesh;
        req.SupportMaxWeight = SupportMaxWeight;
        req.SupportBase = SupportBase;
    }

    /// <summary>
    /// Locked copy under a new name. isHatching is not passed, so the copy gets the default false.
    /// </summary>
    public SupportStructurePreset Lock(string newName) => new SupportStructurePreset(newName, false, true,
        IsCurvePreset, SupportD, SupportMinD, MinDepth, TotalTipLength, SupportAngle, AvoidMesh, SupportMaxWeight,
        SupportBase, CrossbarConnectR, VerticalCrossbarDist, ArealDistributionMethod, MaxInclinationAngle,
        DistanceInMethod);

    public bool Equals(SupportStructurePreset other)
    {
        if (other is null) return false;

        // Compares name, flags and every numeric setting. IsHatching and the two colour properties
        // are not compared.
        return ReferenceEquals(this, other) || Name == other.Name && BuiltIn == other.BuiltIn && Locked == other.Locked
                                             && AvoidMesh.Equals(other.AvoidMesh) &&
                                             IsCurvePreset == other.IsCurvePreset &&
                                             MinDepth.Equals(other.MinDepth) &&
                                             SupportAngle.Equals(other.SupportAngle) &&
                                             SupportBase.Equals(other.SupportBase) &&
                                             SupportMaxWeight.Equals(other.SupportMaxWeight) &&
                                             SupportD.Equals(other.SupportD) && SupportMinD.Equals(other.SupportMinD) &&
                                             TotalTipLength.Equals(other.TotalTipLength) &&
                                             CrossbarConnectR.Equals(other.CrossbarConnectR) &&
                                             VerticalCrossbarDist.Equals(other.VerticalCrossbarDist) &&
                                             ArealDistributionMethod == other.ArealDistributionMethod &&
                                             MaxInclinationAngle.Equals(other.MaxInclinationAngle) &&
                                             DistanceInMethod.Equals(other.DistanceInMethod);
    }


    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((SupportStructurePreset)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Folds in the same fields Equals compares, in a fixed order, so equal presets always
            // produce equal hashes.
            int hashCode = Name is not null ? Name.GetHashCode() : 0;
            hashCode  = (hashCode * 397) ^ BuiltIn.GetHashCode();
            hashCode  = (hashCode * 397) ^ Locked.GetHashCode();
            hashCode  = (hashCode * 397) ^ AvoidMesh.GetHashCode();
            hashCode  = (hashCode * 397) ^ IsCurvePreset.GetHashCode();
            hashCode  = (hashCode * 397) ^ MinDepth.GetHashCode();
            hashCode  = (hashCode * 397) ^ SupportAngle.GetHashCode();
            hashCode  = (hashCode * 397) ^ SupportBase.GetHashCode();
            hashCode  = (hashCode * 397) ^ SupportMaxWeight.GetHashCode();
            hashCode  = (hashCode * 397) ^ SupportD.GetHashCode();
            hashCode  = (hashCode * 397) ^ SupportMinD.GetHashCode();
            hashCode  = (hashCode * 397) ^ TotalTipLength.GetHashCode();
            hashCode  = (hashCode * 397) ^ CrossbarConnectR.GetHashCode();
            hashCode  = (hashCode * 397) ^ VerticalCrossbarDist.GetHashCode();
            hashCode  = (hashCode * 397) ^ ArealDistributionMethod.GetHashCode();
            hashCode  = (hashCode * 397) ^ MaxInclinationAngle.GetHashCode();
            hashCode  = (hashCode * 397) ^ DistanceInMethod.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(SupportStructurePreset left, SupportStructurePreset right) => Equals(left, right);
    public static bool operator !=(SupportStructurePreset left, SupportStructurePreset right) => !Equals(left, right);
}

[Singleton]
public class SupportStructurePresetManager : DataManager<SupportStructurePreset>
{
    /// <summary>
    /// Same singleton pattern as the platform manager, stored in "presets.json".
    /// </summary>
    SupportStructurePresetManager() : base("presets.json")
    {
    }

    public static SupportStructurePresetManager Instance => Nested.SingletonInstance;

    class Nested
    {
        internal static readonly SupportStructurePresetManager SingletonInstance = new();
    }

    /// <summary>
    /// Same three cases as the platform manager: built-in new deletes old, editable old is
    /// replaced, and built-in or locked old gets the new one added beside it. PrintStudioCore is
    /// always patched afterwards.
    /// </summary>
    public override async Task PatchAsync(SupportStructurePreset old, SupportStructurePreset @new)
    {
        if (@new.BuiltIn)
            await DeleteAsync(old);
        else if (!old.BuiltIn && !old.Locked)
        {
            if (!ReferenceEquals(old, @new)) await ReplaceAsync(old, @new);
        }
        else await AddAsync(@new);

        await PrintStudioCore.Instance.PatchAsync(old, @new);
    }
}

#nullable disable
public class SupportStructuresRequest
{
#region Configuration

    public bool Enabled;
    public float SupportAngle;
    public bool SupportBase;
    public uint SupportMaxWeight;
    public float SupportD;
    public float TotalTipLength;
    public float MinDepth;
    public float SupportMinD;

    public float VerticalCrossbarDist;
    public float CrossbarConnectR;

    public bool AvoidMesh;

    /// <summary>
    /// AttributesMap[i] holds the attribute value of index i. AttributesValues lists the values in
    /// use, and AttributesNames maps a value to a preset name.
    /// </summary>
    public int[] AttributesMap;
    public int[] AttributesValues;
    public int[] AvoidVertices;
    public Dictionary<int, string> AttributesNames;

    /// <summary>
    /// Half the diameter: SupportD 1.2 gives 0.6.
    /// </summary>
    public float SupportR => SupportD / 2;

    /// <summary>
    /// Tip length outside the minimum depth: TotalTipLength 3 and MinDepth 0.5 give 2.5.
    /// </summary>
    public float TipLength => TotalTipLength - MinDepth;

    public float SupportMinR => SupportMinD / 2;

#endregion

    /// <summary>
    /// Computes a hash over the state of all supports.
    /// </summary>
    public int SupportsHash(HandleEx h, List<SupportStructurePreset> presets)
    {
        // Seeds the hash with the handle's time, then joins each preset's value hash in list
        // order. A changed preset, a reordered list or a newer handle time therefore all change
        // the result.
        long handleHash = h.Time;
        int hash = HashCodes.Create(handleHash).NiceHashCode;
        foreach (SupportStructurePreset preset in presets)
        {
            hash = AlgorithmHashCode.JoinHashCodes(hash, preset.GetHashCode());
        }
        return hash;
    }

    public int StabilitiesHash(HandleEx h, int presetHash, IPropertyByType<bool> useAvoidVertices)
        => HashCodes.Create(h.Time, presetHash, useAvoidVertices.ReadonlyValue).NiceHashCode;

    public int OverhangsHash(HandleEx h, IPropertyByType<bool> useAvoidVertices)
        => HashCodes.Create(h.Time, useAvoidVertices.ReadonlyValue).NiceHashCode;

    /// <summary>
    /// Returns an empty array when the value is not listed or the map is null or empty;
    /// AttributesValues must be set before the call. With map [2,0,2] and value 2, the scan returns
    /// [0,2].
    /// </summary>
    public int[] GetComponent(int value)
    {
        if (!AttributesValues.Contains(value) || AttributesMap.IsNullOrEmpty())
            return [];
        List<int> faces = [];
        for (int i = 0; i < AttributesMap.Length; i++)
        {
            if (AttributesMap[i] == value)
                faces.Add(i);
        }

        return faces.ToArray();
    }

    /// <summary>
    /// Looks up the value's name. If it has none, falls back to the name for value 0, and failing
    /// that to PrintStudioCore's default point preset.
    /// </summary>
    public string GetName(int value)
        => AttributesNames.ContainsKey(value)
               ? AttributesNames[value]
               : (AttributesNames.ContainsKey(0)
                      ? AttributesNames[0]
                      : PrintStudioCore.Instance.DefaultPointPreset.Value);
}
