using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using System.Numerics;
using System.Xml.Linq;
using Vortice.Mathematics;
using Style = Dental.VisLibPP.XMLUtils.Style;


namespace Dental.VisLibPP.Renderers.Primitive
{
    /// <summary>
    /// A single grabbable point that lives on the mesh of the renderer it is attached to and
    /// follows that renderer's position and deletion.
    /// </summary>
    public class PointRenderer : RendererBase, IInfoRenderer
    {
        public const string XMLTitle = "Point";
        public const string XElem = "X";
        public const string YElem = "Y";
        public const string ZElem = "Z";
        public const string VertexIDElem = "VertexID";
        public const string NameElem = "Name";
        public const string StyleOverrideSuffixElem = "StyleOverrideElem";

        /// <summary>
        /// Holds the position at grab start so an undone grab can restore it; null once restored or
        /// when no grab has started.
        /// </summary>
        Vector3? _restorePosition;
        bool _pointMoved;
        Vector3 _spherePosition;


        public readonly AsyncProperty<string> Info;

        /// <summary>
        /// The point has been hit at the start of grabbing
        /// </summary>
        public readonly AsyncEventHandler<PointRenderer> PointHitAsync = new();
        /// <summary>
        /// Called during point is moved by grabbed. During the last call of the sequence,
        /// <see cref="PointMovedAsync"/> is called if the <see cref="RendererBase.MouseGrabMoveAsync(InteractionSource)"/> returned true
        /// </summary>
        public readonly AsyncEventHandler<PointRenderer> PointMovingAsync = new();
        /// <summary>
        /// Called at the last call of grabbing the point, if the point was moved at all
        /// </summary>
        public readonly AsyncEventHandler<PointRenderer> PointMovedAsync = new();
        /// <summary>
        /// Called whenever the grabbed point is moved even partially
        /// </summary>
        public readonly AsyncEventHandler<Tuple<Vector3, Vector3>> PositionChangedAsync = new();

        readonly List<Restriction> _restrictions = new();
        /// <summary>
        /// A position is accepted only if every restriction returns true for the hit.
        /// </summary>
        public delegate bool Restriction(HitTestResult h);

        readonly List<RestrictionOddEven> _restrictionsOddEven = new();
        /// <summary>
        /// Like Restriction, but also receives the current OddEven flag.
        /// </summary>
        public delegate bool RestrictionOddEven(HitTestResult h, bool oddEven);



        public PointRenderer(RendererBase attachedTo, Vector3 position, D3DApp target) : base(target)
        {
            Info = new(new AsyncPropertyCA<string>(() => RefreshToStyle(null, false)));
            AttachedTo = attachedTo;
            // The point disposes itself when the renderer it is attached to is deleted; the
            // handler is removed again on dispose.
            AttachedTo?.DeletedAsync.Add(SourceDeletedAsync);
            // UpdatePosition reads AttachedTo, so AttachedTo must be set first.
            UpdatePosition();
            SetWorldTransform(AttachedTo?.CurrentMoveWorld ?? Matrix4x4.Identity);
            if (AttachedTo != null)
            {
                CurrentDentalObject = AttachedTo.CurrentDentalObject;
                ReferenceDentalObject = AttachedTo.ReferenceDentalObject;
            }
            _spherePosition = position;
            HasInteractiveEditing = true;
            AllowGrabOnRightClick = true;
        }
        public PointRenderer(RendererBase attachedTo, HitTestResult h, D3DApp target) : base(target)
        {
            Info = new(new AsyncPropertyCA<string>(() => RefreshToStyle(null, false)));
            AttachedTo = attachedTo;
            AttachedTo?.DeletedAsync.Add(SourceDeletedAsync);
            UpdatePosition();
            SetWorldTransform(AttachedTo?.CurrentMoveWorld ?? Matrix4x4.Identity);
            if (AttachedTo != null)
            {
                CurrentDentalObject = AttachedTo.CurrentDentalObject;
                ReferenceDentalObject = AttachedTo.ReferenceDentalObject;
            }
            _spherePosition = h.PointObjectSpace;
            HasInteractiveEditing = true;
            AllowGrabOnRightClick = true;
            // Unlike the position constructor, this one records the mesh vertex closest to the
            // hit.
            _closestVertexID = h.GetVertexClosestToHit();
        }

        protected override Task InternalDisposeAsync(bool disposing)
        {
            // The handler is not removed from a renderer that is already disposed.
            if (AttachedTo != null && !AttachedTo.IsDisposed)
                AttachedTo.DeletedAsync.Remove(SourceDeletedAsync);
            return base.InternalDisposeAsync(disposing);
        }

        /// <summary>
        /// Retrieving object position
        /// <para/>
        /// Note: no callbacks are done of this point. If needed, use <see cref="SetSpherePositionAsync(Vector3)"/>
        /// </summary>
        public Vector3 SpherePosition => _spherePosition;
        public bool OddEven
        {
            get; set;
        }

        public async Task SetSpherePositionAsync(Vector3 newValue)
        {
            // The modification message is hidden when the value is unchanged and shown otherwise,
            // even though nothing else happens then.
            bool same = _spherePosition == newValue;
            SetModificationMessageVisibility(!same);
            if (same)
                return;
            var oldValue = _spherePosition;
            _spherePosition = newValue;
            await PositionChangedAsync.InvokeAsync(new Tuple<Vector3, Vector3>(oldValue, newValue));
        }
        /// <summary>
        /// Sets a new sphere position, but first it checks the restrictions
        /// </summary>
        /// <returns>Returns false if the value wasn't set due to restrictions</returns>
        public async Task<bool> SetSpherePositionAsync(HitTestResult h)
        {
            if (!PassRestrictions(h))
                return false;
            var newValue = h.PointObjectSpace;
            // The vertex ID is updated before the position so PositionChangedAsync handlers see
            // the matching vertex.
            _closestVertexID = h.GetVertexClosestToHit();
            await SetSpherePositionAsync(newValue);
            return true;
        }


        public RendererBase AttachedTo { get; }
        protected async Task OnPointMovedAsync(EventArgs e)
        {
            await PointMovedAsync.InvokeAsync(this);
        }
        async Task SourceDeletedAsync(RendererBase renderToDelete)
        {
            await DisposeAsync();
        }
        protected override void UpdatePosition()
        {
            if (AttachedTo == null)
                return;
            Position = AttachedTo.Position;
        }
        protected override void GenerateGeometry()
        {
            SetFromBlock(Target?.SphereGeometry.Value);
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            World = Matrix4x4.CreateTranslation(SpherePosition);
            SetMatrixConversion(0, true);
            DrawBuffers();
        }
        /// <summary>
        /// Length of the transformed unit X axis, for example 2 for a parent scaled by 2; this
        /// assumes uniform scale.
        /// </summary>
        public float ParentScale => Vector3.TransformNormal(Vector3.UnitX, AttachedTo?.VisibleWorld ?? Matrix4x4.Identity).Length();
        public override Matrix4x4 VisibleWorldWithoutPostEffects
        => Matrix4x4.CreateScale(RadiusScale/(Target.GlobalView.Scale * ParentScale)) * base.VisibleWorldWithoutPostEffects * CurrentMoveWorld;

        int _closestVertexID;
        public int ClosestVertexID => _closestVertexID;




        public override HitTestResult HitTest()
        {
            if (!IsVisible)
                return null;
            var h = base.HitTest();
            if (h != null)
                h.HitMedium = EHitMedium.Point3D;
            return h;
        }

        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            _pointMoved = false;
            // A right click on an unlocked point deletes it instead of starting a grab.
            if (!ObjectLocked && source.IsRightMouseButtonClicked)
            {
                await DisposeAsync();
                return EHitMedium.Nothing;
            }
            _restorePosition = SpherePosition;
            await PointHitAsync.InvokeAsync(this);
            return await Task.FromResult(EHitMedium.Point3D);
        }
        /// <summary>
        /// Updates the point position to grabbed coordinates
        /// </summary>
        public override async Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            // Only the last move of a sequence snaps to the mesh; earlier calls report true
            // without moving.
            if (!source.LastOne)
                return true;
            bool dirty = await SetPointToMeshAsync(source);
            // Accumulated so that release fires PointMovedAsync if any move in the grab changed
            // the point.
            _pointMoved |= dirty;
            if (dirty)
                await PointMovingAsync.InvokeAsync(this);
            RequestUpdate();
            return await Task.FromResult(dirty);
        }
        public override async Task MouseGrabReleasedAsync(InteractionSource source)
        {
            await base.MouseGrabReleasedAsync(source);
            if (_pointMoved)
                await OnPointMovedAsync(EventArgs.Empty);
            RequestUpdate();
            _pointMoved = false;
        }
        public override async Task MouseGrabReleaseUndoChangesAsync(InteractionSource source)
        {
            await base.MouseGrabReleaseUndoChangesAsync(source);
            _pointMoved = false;
            // Without a stored grab-start position there is nothing to restore.
            if (!_restorePosition.HasValue)
                return;
            await SetSpherePositionAsync(_restorePosition.Value);
            _restorePosition = null;
            RequestUpdate();
        }

        public override bool CanBeBaseForHitTest
        {
            get
            {
                return false;
            }
        }

        async Task<bool> SetPointToMeshAsync(InteractionSource source)
        {
            if (CurrentDentalObject.IsNull())
                return false;
            bool dirty = false;
            // Only the current dental object is hit-tested, so the point cannot jump to another
            // mesh.
            HitTestResult hit = Target.GetHit(new eDentalObject[] { CurrentDentalObject! }, source);
            // Any warning is hidden first and shown again only when the ray misses the mesh.
            D3DApp.HideMeshWarning();
            if (hit != null)
            {
                // A rejected hit leaves the point where it is and counts as no movement.
                if (!PassRestrictions(hit))
                    return false;
                _closestVertexID = hit.GetVertexClosestToHit();
                await SetSpherePositionAsync(hit.PointObjectSpace);
                dirty = true;
            }
            else
            {
                D3DApp.ShowMeshWarning(Target, CurrentDentalObject!);
            }
            return dirty;
        }

        /// <summary>
        /// Transform the point's position via a given transformation matrix
        /// </summary>
        public async Task TransformObjectAsync(Matrix4x4 m)
        {
            Vector4 temp = Vector4.Transform(new Vector4(SpherePosition.X, SpherePosition.Y, SpherePosition.Z, 1), m);
            // Dividing by W makes projective matrices work; for affine ones W stays 1.
            temp /= temp.W;
            await SetSpherePositionAsync(new Vector3(temp.X, temp.Y, temp.Z));
            // The new matrix is baked into the position, so the world transform is reset to avoid
            // applying it twice.
            ResetWorldTransform();
        }

        /// <summary>
        /// Initializes an instance from the given xml element
        /// <para/>
        /// The grabbable style is applied; a stored style override suffix is taken over
        /// </summary>
        public static async Task<PointRenderer?> ParseXMLAsync(RendererBase attachTo, D3DApp target, XElement e)
        {
            if (e.Name != XMLTitle)
                return null;
            XElement xp = e.Element(XElem)!;
            XElement yp = e.Element(YElem)!;
            XElement zp = e.Element(ZElem)!;
            XElement ip = e.Element(VertexIDElem)!;
            XElement n = e.Element(NameElem)!;
            // X, Y, Z and VertexID are required; Name and the style suffix are optional.
            // Unparsable coordinates become 0 and an unparsable vertex ID becomes -1.
            if (xp == null || yp == null || zp == null || ip == null)
                return null;
            PointRenderer re = new(attachTo, new Vector3(xp.Value.AsFloat().GetValueOrDefault(), yp.Value.AsFloat().GetValueOrDefault(), zp.Value.AsFloat().GetValueOrDefault()), target)
            {
                _closestVertexID = ip.Value.AsInt().GetValueOrDefault(-1),
                CurrentToolObject = Dental.Utils.eToolObject.Point,
                Name = n?.Value ?? string.Empty
            };
            XElement s = e.Element(StyleOverrideSuffixElem)!;
            if (s != null)
                re.StyleOverrideSuffix = s.Value;
            await re.RefreshToStyle(Style.OnlyGrabbable, false);
            return re;
        }
        /// <summary>
        /// Check correctness of given xml, returning the name
        /// </summary>
        /// <returns>null if validation crashed, empty string if validated, but no name was there, the name otherwise</returns>
        public static string? ValidateXML(XElement e)
        {
            if (e.Name != XMLTitle)
                return null;
            XElement xp = e.Element(XElem)!;
            XElement yp = e.Element(YElem)!;
            XElement zp = e.Element(ZElem)!;
            XElement ip = e.Element(VertexIDElem)!;
            XElement n = e.Element(NameElem)!;
            if (xp == null || yp == null || zp == null || ip == null)
                return null;
            // Same required elements as ParseXMLAsync, so a validated element also parses.
            return n?.Value ?? string.Empty;
        }

        /// <summary>
        /// Generates a point renderer from given coordinates with the grabbable style applied
        /// </summary>
        public static async Task<PointRenderer> GenerateAsync(RendererBase attachTo, D3DApp target, Vector3 pt)
        {
            PointRenderer re = new(attachTo, pt, target)
            {
                _closestVertexID = -1,
                CurrentToolObject = Dental.Utils.eToolObject.Point,
                Name = string.Empty
            };
            await re.RefreshToStyle(Style.OnlyGrabbable, false);
            return re;
        }

        /// <summary>
        /// Generates xml element to reproduce the renderer
        /// <para/>
        /// The style should not be saved via <see cref="SerializeStyle"/>
        /// but via <see cref="StyleOverrideSuffix"/> and then a call of <see cref="RefreshToStyle(string?)"/>
        /// </summary>
        public XElement GenerateXML()
        {
            return GenerateXML(this.SpherePosition, ClosestVertexID, Name, StyleOverrideSuffix);
        }
        /// <summary>
        /// Generates xml elements to reproduce the renderer
        /// <para/>
        /// The style should not be saved via <see cref="SerializeStyle"/>
        /// but via <see cref="StyleOverrideSuffix"/> and then a call of <see cref="RefreshToStyle(string?)"/>
        /// <para/>
        /// This method can generate elements with duplicit names
        /// </summary>
        public static XElement? GenerateXML(PointRenderer[] rs)
        {
            if (rs == null || rs.Length == 0)
                return null;
            // All points share the vertex ID, name and style suffix of the first renderer; only
            // the positions differ.
            return GenerateXML(rs.Select(r => r.SpherePosition).ToArray(), rs.Select(r => r.ClosestVertexID).FirstOrDefault(), rs.Select(r => r.Name).FirstOrDefault(), rs.Select(r => r.StyleOverrideSuffix).FirstOrDefault());
        }
        /// <summary>
        /// Generates xml element to reproduce the point from given sources
        /// <para/>
        /// Use only for custom point definition
        /// <para/>
        /// The style should not be saved via <see cref="SerializeStyle"/>
        /// but via <see cref="StyleOverrideSuffix"/> and then a call of <see cref="RefreshToStyle(string?)"/>
        /// </summary>
        public static XElement GenerateXML(Vector3 pos, int vertexID, string name, string? styleOverrideSuffix = null)
        {
            XElement point = new(XMLTitle);
            point.SetElementValue(XElem, pos.X);
            point.SetElementValue(YElem, pos.Y);
            point.SetElementValue(ZElem, pos.Z);
            point.SetElementValue(VertexIDElem, vertexID);
            // Empty names and suffixes are left out, and parsing reads a missing name back as an
            // empty string.
            if (!string.IsNullOrEmpty(name))
                point.SetElementValue(NameElem, name);
            if (!string.IsNullOrEmpty(styleOverrideSuffix))
                point.SetElementValue(StyleOverrideSuffixElem, styleOverrideSuffix);
            return point;
        }
        /// <summary>
        /// Generates xml elements to reproduce multiple points from given sources
        /// <para/>
        /// Use only for custom point definition
        /// <para/>
        /// The style should not be saved via <see cref="SerializeStyle"/>
        /// but via <see cref="StyleOverrideSuffix"/> and then a call of <see cref="RefreshToStyle(string?)"/>
        /// </summary>
        public static XElement GenerateXML(Vector3[] pos, int vertexID, string name, string? styleOverrideSuffix = null)
        {
            // Every point is written with the same vertex ID, name and suffix.
            XElement ret = new("Points");
            foreach (Vector3 v in pos)
            {
                XElement point = new(XMLTitle);
                point.SetElementValue(XElem, v.X);
                point.SetElementValue(YElem, v.Y);
                point.SetElementValue(ZElem, v.Z);
                point.SetElementValue(VertexIDElem, vertexID);
                if (!string.IsNullOrEmpty(name))
                    point.SetElementValue(NameElem, name);
                if (!string.IsNullOrEmpty(styleOverrideSuffix))
                    point.SetElementValue(StyleOverrideSuffixElem, styleOverrideSuffix);
                ret.Add(point);
            }
            return ret;
        }
        /// <summary>
        /// Generates xml element to reproduce the point
        /// <para/>
        /// The style should not be saved via <see cref="SerializeStyle"/>
        /// but via <see cref="StyleOverrideSuffix"/> and then a call of <see cref="RefreshToStyle(string?)"/>
        /// </summary>
        public static XElement GenerateXMLOf(Vector3 position, int vertexID, string name, string? styleOverrideSuffix = null)
        {
            XElement point = new(XMLTitle);
            point.SetElementValue(XElem, position.X);
            point.SetElementValue(YElem, position.Y);
            point.SetElementValue(ZElem, position.Z);
            point.SetElementValue(VertexIDElem, vertexID);
            if (!string.IsNullOrEmpty(name))
                point.SetElementValue(NameElem, name);
            if (!string.IsNullOrEmpty(styleOverrideSuffix))
                point.SetElementValue(StyleOverrideSuffixElem, styleOverrideSuffix);
            return point;
        }

        public void AddRestriction(Restriction r)
        {
            // Adding the same delegate twice is ignored, so one Remove always drops it.
            if (_restrictions.Contains(r))
                return;
            _restrictions.Add(r);
        }
        public void Remove(Restriction r)
        {
            _restrictions.Remove(r);
        }
        public void AddRestriction(RestrictionOddEven r)
        {
            if (_restrictionsOddEven.Contains(r))
                return;
            _restrictionsOddEven.Add(r);
        }
        public void Remove(RestrictionOddEven r)
        {
            _restrictionsOddEven.Remove(r);
        }
        bool PassRestrictions(HitTestResult hit)
        {
            // With no restrictions registered, every hit passes.
            return _restrictions.All(r => r(hit)) &&
                    _restrictionsOddEven.All(r => r(hit, OddEven));
        }

        public int GetContentHash()
        {
            // Only the name and position feed the hash; vertex ID and style do not.
            return Dental.VisLibPP.Core.Algorithm.HashCode.JoinHashCodes((Name ?? string.Empty).GetHashCode(), SpherePosition.GetHashCode());
        }
        public IPropertyByType<string> InfoRO => Info;

        /// <summary>
        /// Adds this point as one sphere instance, reusing an equal material already in the list or
        /// appending a new one; the material index is that list position.
        /// </summary>
        public void InstancePoints(List<MaterialInstancedRenderer<Vector4>.MaterialT> points, List<PerMaterial> materials)
        {
            World = Matrix4x4.CreateTranslation(SpherePosition);
            SetMatrixConversion(0, true);
            var mat = PrepareMaterial();
            int matID = -1;
            for (int i = 0; i < materials.Count; i++)
            {
                var material = materials[i];
                if (PerMaterial.Equal(ref mat, ref material))
                {
                    matID = i;
                    break;
                }
            }
            if (-1 == matID)
            {
                matID = materials.Count;
                materials.Add(mat);
            }
            var mT = VisibleWorld;
            // The instance radius is the length of the transformed X axis, matching the
            // size-keeping scale in VisibleWorldWithoutPostEffects.
            float scale = Vector3.TransformNormal(Vector3.UnitX, mT).Length();
            // SequenceID is used when set, otherwise RendererID.
            points.Add(new(new Vector4(mT.Translation, scale), matID, (int)(SequenceID ?? RendererID), LastZBias));
        }
    }
}
