/*
 * Computes where the articulator's condylar points sit, moves renderers with a shared transform,
 * loads the articulator, and handles its parameters. ComputeCondylarPoint builds a raw point from
 * the movement parameters and passes it to AlignCondylarPoint. AlignCondylarPoint converts the
 * point into each proxy's local space, lets medial proxies set its height from a height map, then
 * converts it back. CorrectCondylarPoints then nudges a pair of points until their distance
 * matches IntercondylarDistance. MoveRenderers and UndoExtras share _keptWorlds, which holds
 * earlier world transforms so a move can be composed with them and later undone. InitializeAsync
 * loads XML defaults before the data source, then sets up parameters, geometry and visibility.
 */
using Dental.Utils;
using System.Text;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using System.Runtime.CompilerServices;
using Dental.VisLibPP.DirectX.Controls;
using Vortice.Mathematics;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Vortice.Direct3D11;
using System.Numerics;
using Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;

namespace Dental.VisLib.Articulator;

public partial class Articulator : ManagedEntity
{
    /// <summary>
    /// Gives every renderer in MovingObjects and MovingExtras the world m. When KeepWorld is on and
    /// a kept world exists for a renderer, that world becomes kW * m instead: under
    /// System.Numerics' row-vector convention, the kept transform is applied first and m after it.
    /// </summary>
    private void MoveRenderers(Matrix4x4 m)
    {
        bool keptWorldRestore = KeepWorld.Value;

        // Moving objects
        foreach (RendererBase renderer in MovingObjects.Value)
        {
            Matrix4x4? kW = _keptWorlds.GetOrDefault(renderer);
            if (keptWorldRestore && kW.HasValue)
            {
                SetWorld(renderer, kW.Value * m);
            }
            else
            {
                SetWorld(renderer, m);
            }
        }

        // Runs before the extras are handled, so renderers that have left both lists get their
        // kept world back and drop out of _keptWorlds before the new extras are recorded.
        UndoExtras();

        // Moving Extra objects
        if (keptWorldRestore)
        {
            // An extra's world is recorded only the first time it is seen, so repeated calls
            // compose m with that first world and not with a world that is already moved. Moving
            // objects are not recorded here and use a kept world only if one already exists.
            foreach (RendererBase renderer in MovingExtras.Value)
            {
                if (!_keptWorlds.ContainsKey(renderer))
                {
                    _keptWorlds.Add(renderer, GetWorld(renderer));
                }
            }
        }
        foreach (RendererBase renderer in MovingExtras.Value)
        {
            Matrix4x4? kW = _keptWorlds.GetOrDefault(renderer);
            if (keptWorldRestore && kW.HasValue)
            {
                SetWorld(renderer, kW.Value * m);
            }
            else
            {
                SetWorld(renderer, m);
            }
        }
    }

    /// <summary>
    /// Restores kept worlds and removes them from _keptWorlds. Keys are collected first and removed
    /// afterwards, because the dictionary cannot change while the Where query is still enumerating
    /// it.
    /// </summary>
    private void UndoExtras(bool force = false)
    {
        List<RendererBase> redidWorlds = new List<RendererBase>();
        // && binds tighter than ||, so force restores every entry; otherwise only renderers in
        // neither MovingExtras nor MovingObjects are restored.
        foreach (KeyValuePair<RendererBase, Matrix4x4> pair in _keptWorlds.Where(t => force || MovingExtras.Value.IndexOf(t.Key) == -1 && MovingObjects.Value.IndexOf(t.Key) == -1))
        {
            SetWorld(pair.Key, pair.Value);
            redidWorlds.Add(pair.Key);
        }
        // kept worlds need only for one frame update
        foreach (RendererBase renderer in redidWorlds)
        {
            _keptWorlds.Remove(renderer);
        }
    }

    /// <summary>
    /// Iterates at most 20 times and stops once the point distance is within 0.01 of
    /// IntercondylarDistance; lU and rU are updated in place through ref. Example: with distance
    /// 112 and IntercondylarDistance 110, diff is 2 and horizontalAdjustment is (2,0,0).
    /// verticalAdjustment is the excess along the line joining the points, here a vector of length
    /// 2. The default mode moves each point by half in X; modes 1 and 2 move only one point, and
    /// modes 3 to 5 use verticalAdjustment.
    /// </summary>
    private void CorrectCondylarPoints(ref Vector3 lU, ref Vector3 rU, MultiPartRenderer leftProxy, MultiPartRenderer rightProxy, string leftSide, string rightSide, int mode)
    {
        Vector3 dir = new Vector3(1f, 0f, 0f);
        for (int i = 0; i < 20; i++)
        {
            float diff = (lU - rU).Length() - IntercondylarDistance;
            if (Math.Abs(diff) < 0.01)
            {
                break;
            }

            Vector3 horizontalAdjustment = dir * diff;
            Vector3 lRDir = lU - rU;
            Vector3 normDir = lRDir.PatchedNormalize();
            normDir *= IntercondylarDistance;
            Vector3 verticalAdjustment = lRDir - normDir;

            // Adjustments are added in each proxy's local space and converted back to global
            // before alignment.
            lU = leftProxy.PointInLocal(lU);
            rU = rightProxy.PointInLocal(rU);
            switch (mode)
            {
                case 1:
                    rU -= horizontalAdjustment;
                    break;
                case 2:
                    lU += horizontalAdjustment;
                    break;
                case 3:
                    rU += verticalAdjustment / 2f;
                    lU -= verticalAdjustment / 2f;
                    break;
                case 4:
                    lU -= verticalAdjustment;
                    break;
                case 5:
                    rU += verticalAdjustment;
                    break;
                default:
                    rU -= horizontalAdjustment / 2f;
                    lU += horizontalAdjustment / 2f;
                    break;
            }

            lU = leftProxy.PointInGlobal(lU);
            rU = rightProxy.PointInGlobal(rU);
            // A point is re-aligned to its proxies unless the mode moved only the other point:
            // modes 1 and 5 skip the left point, and modes 2 and 4 skip the right point.
            if (mode != 5 && mode != 1) lU = AlignCondylarPoint(leftSide, lU);
            if (mode != 4 && mode != 2) rU = AlignCondylarPoint(rightSide, rU);
        }
    }

    /// <summary>
    /// The X of the point comes from an arc of radius ellipseHeight, which equals
    /// IntercondylarDistance, centred on the opposite condyle; the laterotrusion value is the arc
    /// length. Example: IntercondylarDistance 100 and LaterotrusionLeft 10 give a = 0.1, X = 50 −
    /// 100·cos 0.1 ≈ −49.5, and Y ≈ 9.98 − 10 ≈ −0.02. With zero laterotrusion the fallback (−50,
    /// 0) gives the same value the arc reaches at a = 0.
    /// </summary>
    private Vector3 ComputeCondylarPoint(string side)
    {
        MultiPartRenderer[] decorations = GetGeometryGroup("Condyle" + side + "Decorations").ToArray();
        MultiPartRenderer[] details = GetGeometryGroup("Sideshift" + side + "Detail").ToArray();

        Vector3 result = new Vector3();
        Vector2 point;
        float halfConDist = IntercondylarDistance / 2f;
        float ellipseHeight = halfConDist * 2f;
        float protrusion = Protrusion - Retrusion;
        float llM = LaterotrusionLeft;
        float lrM = LaterotrusionRight;
        if (IsLeftSide(side))
        {
            if (llM > 0f)
            {
                double a = llM / ellipseHeight;
                point = new Vector2((float)(halfConDist - ellipseHeight * Math.Cos(a)), (float)(ellipseHeight * Math.Sin(a)));
                point.Y -= llM;
            }
            else
            {
                point = new Vector2(-halfConDist, 0f);
            }
        }
        else if (lrM > 0f)
        {
            double a = lrM / ellipseHeight;
            point = new Vector2((float)(ellipseHeight * Math.Cos(a) - halfConDist), (float)(ellipseHeight * Math.Sin(a)));
            point.Y -= lrM;
        }
        else
        {
            point = new Vector2(halfConDist, 0f);
        }

        // The net protrusion (Protrusion minus Retrusion) shifts Y only when no sideshift detail
        // exists.
        if (!details.Any()) point.Y += protrusion;
        // Only point.X enters result directly; point.Y is handed to AlignCondylarPoint as a
        // translation. The rest of result is the first detail's origin minus the first
        // decoration's origin, where each group is present.
        result.X += point.X;
        if (details.Any())
        {
            Vector3 detOrigin = details.First().GlobalOrigin();
            result += detOrigin;
        }

        if (decorations.Any())
        {
            Vector3 origin = decorations.First().GlobalOrigin();
            result -= origin;
        }

        result = AlignCondylarPoint(side, result, point.Y);
        return result;
    }

    /// <summary>
    /// The comparison ignores case, and any other value, null included, counts as the right side.
    /// </summary>
    private static bool IsLeftSide(string side) => string.Equals(side, LeftSide, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The sort puts proxies whose ID contains "Bennett" ahead of the others; List.Sort is
    /// unstable, so order within each kind is not fixed. The translation is added once, in the
    /// first sorted proxy's local space. With no proxies, the point comes back unchanged and the
    /// translation is dropped.
    /// </summary>
    private Vector3 AlignCondylarPoint(string side, Vector3 point, float translation = 0f)
    {
        bool first = true;
        List<MultiPartRenderer> proxy = GetProxyGroup(side).ToList();
        proxy.Sort((a, b) =>
        {
            bool fA = !a.ID.Contains("Bennett");
            bool sA = !b.ID.Contains("Bennett");
            if (fA && !sA)
            {
                return 1;
            }

            if (!fA && sA)
            {
                return -1;
            }

            return 0;
        });
        foreach (MultiPartRenderer pr in proxy)
        {
            point = pr.PointInLocal(point);
            if (first)
            {
                point.Y += translation;
                first = false;
            }

            bool isMedial = !pr.ID.Contains("Bennett");
            if (isMedial || LaterotrusionLeft > 0f || LaterotrusionRight > 0f)
            {
                List<float> results = new List<float>();
                if (isMedial)
                {
                    // Null when the proxy has no height map or the sample yields nothing; Z then
                    // stays as it was.
                    float? hr = pr.HeightMapProxy?.Sample(point.XY());
                    if (hr.HasValue)
                    {
                        results.Add(hr.Value);
                    }
                }

                if (results.Any())
                {
                    if (isMedial)
                    {
                        point.Z = results.Max();
                    }
                    else if (IsLeftSide(side))
                    {
                        point.X = Math.Min(results.Min(), point.X);
                    }
                    else
                    {
                        point.X = Math.Max(results.Max(), point.X);
                    }
                }
            }

            point = pr.PointInGlobal(point);
        }
        return point;
    }

    /// <summary>
    /// Casts along Z and first rejects triangles lying wholly on one side of the X or Y plane
    /// through the point.
    /// </summary>
    private static IEnumerable<float> ProcessProxyMeshVertical(int start, int end, MultiPartRenderer.Triangle[] triangles, Vector3 point) =>
        ProcessProxyMeshCore(start, end, triangles, point, Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ, Vector3.Zero);

    /// <summary>
    /// Casts along X and first rejects triangles lying wholly on one side of the Y or Z plane
    /// through the point.
    /// </summary>
    private static IEnumerable<float> ProcessProxyMeshHorizontal(int start, int end, MultiPartRenderer.Triangle[] triangles, Vector3 point) =>
        ProcessProxyMeshCore(start, end, triangles, point, Vector3.UnitY, Vector3.UnitZ, Vector3.UnitX, Vector3.Zero);

    /// <summary>
    /// Runs a Möller–Trumbore ray-triangle test over triangles[start, end) with vertices shifted so
    /// the point is the origin, lazily yielding the signed hit distance along d. Hits on either
    /// side of the point are returned.
    /// </summary>
    private static IEnumerable<float> ProcessProxyMeshCore(int start, int end, MultiPartRenderer.Triangle[] triangles, Vector3 point, Vector3 checkOne, Vector3 checkTwo, Vector3 d, Vector3 o)
    {
        for (int i = start; i < end; i++)
        {
            MultiPartRenderer.Triangle t = triangles[i];
            Vector3 a = t.A.Position - point;
            Vector3 b = t.B.Position - point;
            Vector3 c = t.C.Position - point;

            int Sign(Vector3 v, Vector3 n) => Math.Sign(Vector3.Dot(v, n));

            int signX = Sign(a, checkOne);
            int signY = Sign(b, checkOne);
            int signZ = Sign(c, checkOne);
            // A sum of 3 or −3 means all three vertices lie strictly on one side, so the triangle
            // cannot meet the ray. A vertex lying on the plane gives sign 0 and keeps the triangle
            // in play.
            if (signX + signY + signZ is not 3 and not -3)
            {
                signX = Sign(a, checkTwo);
                signY = Sign(b, checkTwo);
                signZ = Sign(c, checkTwo);
                if (signX + signY + signZ is not 3 and not -3)
                {
                    Vector3 e1 = b - a;
                    Vector3 e2 = c - a;
                    Vector3 p = d.PatchedCross(e2);
                    float det = Vector3.Dot(e1, p);
                    // A near-zero determinant means the ray is parallel to the triangle's plane,
                    // so there is no single hit.
                    if (det is > -1e-8f and < 1e-8f)
                    {
                        continue;
                    }

                    float invDet = 1f / det;
                    Vector3 s = o - a;
                    float u = Vector3.Dot(s, p) * invDet;
                    if (u < 0f || u > 1f)
                    {
                        continue;
                    }

                    Vector3 q = s.PatchedCross(e1);
                    float v = Vector3.Dot(d, q) * invDet;
                    if (v < 0f || u + v > 1f)
                    {
                        continue;
                    }

                    float res = Vector3.Dot(e2, q) * invDet;
                    yield return res;
                }
            }
        }
    }

    /// <summary>
    /// True when p1 and p2 fall on the same side of line ab, judged by whether the two cross
    /// products point the same way. The −1e-6 tolerance counts points on the line as inside.
    /// </summary>
    private static bool Side(Vector3 p1, Vector3 p2, Vector3 a, Vector3 b)
    {
        Vector3 cp1 = (b - a).PatchedCross(p1 - a);
        Vector3 cp2 = (b - a).PatchedCross(p2 - a);
        return Vector3.Dot(cp1, cp2) >= -1e-6f;
    }

    /// <summary>
    /// With the point as origin, checks that the origin is on the same side of each edge as the
    /// opposite vertex. The | in Aggregate evaluates every triangle, and an empty array yields
    /// false.
    /// </summary>
    private static bool IsInside(MultiPartRenderer.Triangle[] triangles, Vector3 point) =>
        triangles
            .Select(triangle => new { triangle, A = triangle.A.Position - point })
            .Select(a => new { a, B = a.triangle.B.Position - point })
            .Select(a => new { a, C = a.a.triangle.C.Position - point })
            .Select(a => Side(Vector3.Zero, a.a.a.A, a.a.B, a.C) && Side(Vector3.Zero, a.a.B, a.a.a.A, a.C) && Side(Vector3.Zero, a.C, a.a.a.A, a.a.B))
            .Aggregate(false, (current, inside) => current | inside);

    private bool IsInsideGeometry(MultiPartRenderer r, Vector3 point) => IsInside(r.EnumGeometry(), point);

    /// <summary>
    /// Matches by substring on GeometryName across decorations and main parts; Union drops
    /// renderers that appear in both. The query is lazy and runs against the collections as they
    /// are when it is enumerated.
    /// </summary>
    private IEnumerable<MultiPartRenderer> GetGeometryGroup(string request) => _decorations.Union(_mainParts).Where(g => g.GeometryName.Contains(request));

    private IEnumerable<MultiPartRenderer> GetMainGeometryGroup(string request) => _mainParts.Where(g => g.GeometryName.Contains(request));

    /// <summary>
    /// Narrows the group to activated renderers whose name also contains ProxyName.
    /// </summary>
    private IEnumerable<MultiPartRenderer> GetProxyGroup(string request) => GetGeometryGroup(request).Where(g => g.GeometryName.Contains(ProxyName) && g.Activated);

    /// <summary>
    /// Walks the optional package folder down to library/Articulators. If any step is missing, the
    /// folder becomes null and the defaults path is combined with a null base. Defaults load before
    /// the file at path.
    /// </summary>
    private async Task GenerateFromXMLAsync(string path)
    {
        LTSFolder folder = await OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.Articulators");
        if (folder is not null)
        {
            folder = await folder.TryGetFolderAsync("library");
        }

        if (folder is not null)
        {
            folder = await folder.TryGetFolderAsync("Articulators");
        }

        await LoadDefaults(Legacy.CombinePaths(folder is not null ? folder.Path : null, DefaultsXMLLocation));
        await LoadAsync(path);
    }

    /// <summary>
    /// Initialization of Articulator
    /// </summary>
    public override async Task InitializeAsync()
    {
        // DataSource is read before ClearAsync, which may reset it.
        string path = DataSource;
        await ClearAsync();

        GenerateColormap1();
        await LoadCollisionSchemeTextureAsync();
        await GenerateFromXMLAsync(path);

        // Parameter setup follows the load and comes before geometry and visibility; RestoreAsync
        // sets up visibility before geometry.
        SetupParameters();
        await SetupGeometryAsync();
        await SetupVisibilityAsync();
    }

    /// <summary>
    /// Keeps at most one of the four movement values nonzero: the parameter named by sender keeps
    /// its value and the other three are set to zero. Example: setting LaterotrusionLeft while
    /// Protrusion is 2 resets Protrusion, Retrusion and LaterotrusionRight to 0. Names match
    /// case-insensitively, either the constant or its "@" form; other names change nothing.
    /// </summary>
    private void ValidateParameters(IValueParameter sender)
    {
        lock (_validationLock)
        {
            // A call made while a validation is already running returns at once without touching
            // any value.
            if (_inParameterValidation)
            {
                return;
            }

            _inParameterValidation = true;
            _inRestoring = true;
        }

        lock (_lock)
        {
            string name = sender.Name;

            if (name.Equals(ProtrusionPName, System.StringComparison.OrdinalIgnoreCase) || name.Equals("@Protrusion", System.StringComparison.OrdinalIgnoreCase))
            {
                Retrusion = 0f;
                LaterotrusionLeft = 0f;
                LaterotrusionRight = 0f;
            }
            else if (name.Equals(RetrusionPName, System.StringComparison.OrdinalIgnoreCase) || name.Equals("@Retrusion", System.StringComparison.OrdinalIgnoreCase))
            {
                Protrusion = 0f;
                LaterotrusionLeft = 0f;
                LaterotrusionRight = 0f;
            }
            else if (name.Equals(LaterotrusionLeftPName, System.StringComparison.OrdinalIgnoreCase) || name.Equals("@LaterotrusionLeft", System.StringComparison.OrdinalIgnoreCase))
            {
                Protrusion = 0f;
                Retrusion = 0f;
                LaterotrusionRight = 0f;
            }
            else if (name.Equals(LaterotrusionRightPName, System.StringComparison.OrdinalIgnoreCase) || name.Equals("@LaterotrusionRight", System.StringComparison.OrdinalIgnoreCase))
            {
                Protrusion = 0f;
                Retrusion = 0f;
                LaterotrusionLeft = 0f;
            }
        }

        lock (_validationLock)
        {
            _inRestoring = false;
            _inParameterValidation = false;
        }
    }

    /// <summary>
    /// Appends each parameter's Save output after DataSource with no separator added here, in the
    /// dictionary's enumeration order, under _lock.
    /// </summary>
    public string Save()
    {
        lock (_lock)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DataSource);

            foreach (IArticulatorValueParameter parameter in _allParameters.Values)
            {
                sb.Append(parameter.Save());
            }

            return sb.ToString();
        }
    }

    public async Task<bool> RestoreAsync(string[] values)
    {
        Dictionary<string, IValueParameter> current;
        lock (_lock)
        {
            _inRestoring = true;
            // Snapshots every parameter except opacity under the lock, keyed by name; ToDictionary
            // throws if two parameters share a name.
            current = _allParameters.Values.Cast<IValueParameter>().Where(p => !string.Equals(p.Name, OpacityPName, StringComparison.OrdinalIgnoreCase)).ToDictionary(p => p.Name, p => p);
        }

        // _inRestoring stays set across this await and the setup calls below, and is cleared only
        // afterwards.
        bool complete = await current.RestoreParametersAsync(values?.AsDictionary(1));

        await SetupVisibilityAsync();
        await SetupGeometryAsync();

        lock (_lock)
        {
            _inRestoring = false;
            return complete;
        }
    }

    /// <summary>
    /// Fits an area 10 × IntercondylarDistance wide and 15 × HeightUpperArticulatorPart tall into
    /// the target, taking the smaller ratio. Example: distance 100, height 80 and a 1000×600 target
    /// give min(1000/1000, 600/1200) = 0.5.
    /// </summary>
    public void SetZoom()
    {
        float w = IntercondylarDistance * 10f;
        float h = HeightUpperArticulatorPart * 15f;
        int tW = Target.Width;
        int tH = Target.Height;
        float zoom = Math.Min(tW / w, tH / h);
        Target.SetZoomFactor(zoom);
    }

    /// <summary>
    /// Each property looks up its named parameter in the matching typed collection and falls back
    /// when it is missing. This one falls back to −1, the boolean ones below fall back to true, and
    /// the rest fall back to zero.
    /// </summary>
    private float IncisalNeedleRotationRadius => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, IncisalNeedleRotationRadiusPName)?.Value ?? -1f;

    private float CondylarHeadRadius => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, CondylarHeadRadiusPName)?.Value ?? 0f;

    private float IncisalNeedleRadius => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, IncisalNeedleRadiusPName)?.Value ?? 0f;

    private Vector3 IncisalNeedleBias => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, IncisalNeedleBiasPName)?.Value ?? new Vector3();

    private float AnteriorPosteriorDistance => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, AnteriorPosteriorDistancePName)?.Value ?? 0f;

    public float IntercondylarDistance => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, IntercondylarDistancePName)?.Value ?? 0f;

    public float HeightUpperArticulatorPart => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, HeightUpperArticulatorPartPName)?.Value ?? 0f;

    private float HeightFrontPlate => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, HeightFrontPlatePName)?.Value ?? 0f;

    private float HeightIncisalNeedle => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, HeightIncisalNeedlePName)?.Value ?? 0f;

    private Vector3 ArticulatorPosition => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, ArticulatorPositionPName)?.Value ?? new Vector3();

    private Vector3 ArticulationPlaneLegRight => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, ArticulationPlaneLegRightPName)?.Value ?? new Vector3();

    private Vector3 ArticulationPlaneLegLeft => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, ArticulationPlaneLegLeftPName)?.Value ?? new Vector3();

    private Vector3 ArticulationPlaneIncisalNeedle => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, ArticulationPlaneIncisalNeedlePName)?.Value ?? new Vector3();

    private float ArticulationPlaneIncisalNeedleMarkerLengthY => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, ArticulationPlaneIncisalNeedleMarkerLengthYPName)?.Value ?? 0f;

    private bool FrontplateAdjustable => GetSafe<ArticulatorBoolValueParameter>(_booleanParameters, FrontplateAdjustablePName)?.Value ?? true;

    private bool IncisalNeedleRotation => GetSafe<ArticulatorBoolValueParameter>(_booleanParameters, IncisalNeedleRotationPName)?.Value ?? true;

    private float RotationPointShift => GetSafe<ArticulatorSingleValueParameter>(_singleParameters, RotationPointShiftPName)?.Value ?? 0f;

    private Vector3 FrontplateAdjustablePivotPoint => GetSafe<ArticulatorVector3ValueParameter>(_vectorParameters, FrontplateAdjustablePivotPointPName)?.Value ?? new Vector3();

    private float BennettAngleLeft => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, BennettAngleLeftPName)?.Value ?? 0f;

    private float BennettAngleRight => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, BennettAngleRightPName)?.Value ?? 0f;

    private float TiltCondylarGuideRight => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, TiltCondylarGuideRightPName)?.Value ?? 0f;

    private float TiltCondylarGuideLeft => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, TiltCondylarGuideLeftPName)?.Value ?? 0f;

    private float RotationAxisRight => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, RotationAxisRightPName)?.Value ?? 0f;

    private float RotationAxisLeft => GetSafe<ArticulatorSingleRangeParameter>(_rangeParameters, RotationAxisLeftPName)?.Value ?? 0f;
}
