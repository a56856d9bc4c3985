/*
 * Renders a fixed mesh whose vertices are grouped into contiguous index ranges in two lists:
 * attached attributes, which feed hover text and per-vertex attribute maps, and attached regions,
 * which the user can select, merge and split. Selection flows from MouseGrabStartAsync or
 * ReleaseSelection into _selectedRegions and the SelectedRegions property. PriorToRendering later
 * copies that selection into each vertex's Selected flag. Merge and Split rewrite both range
 * lists, build an old-to-new vertex index map and hand it to Remap, which reorders Vertices and
 * Indices and refills the buffers. Both methods treat the two lists as parallel by position, so
 * entry i of one describes the same vertices as entry i of the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Vortice;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using System.Numerics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.DirectX;
using System.ComponentModel.Design;
using Dental.VisLibPP.FileFormats;

namespace Dental.VisLibPP.Renderers.Primitive
{
    //! This renderer has fixed geometry and each vertex has its own material,
    //  also this renderer has attached attributes which allow segmentation
    //  of mesh into single material segments
    public class CorelessMeshRenderer : RendererBase, IHoverRenderer
    {
        /// <summary>
        /// Signature for the hover text callback; ReactToHover calls it with the Attribute of the
        /// range under the cursor.
        /// </summary>
        public delegate string AttributeInformationProc(int i);
        //! Queries optional information about the region attribute that consists of
        //  a text to be displayed in response to mouse hover
        public AttributeInformationProc AttributeInformation;
        /// <summary>
        /// Current selection as the region objects themselves; null means nothing is selected, and
        /// MouseGrabStartAsync assigns a new array instance on each grab.
        /// </summary>
        private VertexAttribute[]? _selectedRegions;
        /// <summary>
        /// Selection last written into the vertex flags by PriorToRendering; it is compared by
        /// reference with _selectedRegions to skip redundant refreshes.
        /// </summary>
        private VertexAttribute[]? _highlightRegions;

        /// <summary>
        /// Immutable inclusive vertex index range From..To tagged with an Attribute value; equality
        /// is by reference, which the HashSet, Contains and IndexOf lookups in this class rely on.
        /// </summary>
        public class VertexAttribute
        {
            public VertexAttribute(int from, int to, int attribute)
            {
                From = from;
                To = to;
                Attribute = attribute;
            }
            [JsonProperty]
            public int From { get; }
            [JsonProperty]
            public int To { get; }
            [JsonProperty]
            public int Attribute { get; }
        }
        /// <summary>
        /// When true, mouse grabs select regions instead of using the base grab, and switching it
        /// off drops the selection.
        /// </summary>
        public readonly Property<bool> CanGrabRegions;
        /// <summary>
        /// Public mirror of the selection; holds an empty array rather than null when nothing is
        /// selected.
        /// </summary>
        public readonly PropertyA<VertexAttribute> SelectedRegions;
        /// <summary>
        /// Ranges carrying per-vertex attribute values used by hover text and the attribute maps.
        /// </summary>
        private readonly List<VertexAttribute> _attachedAttributes = new();
        /// <summary>
        /// Ranges the user can select, merge and split; Merge and Split edit this list in step with
        /// _attachedAttributes.
        /// </summary>
        private readonly List<VertexAttribute> _attachedRegions = new();

        public CorelessMeshRenderer(D3DApp target) : base(target)
        {
            SelectedRegions = new(new PropertyCA<VertexAttribute[]>(defaultValue: Array.Empty<VertexAttribute>()));
            // The callback clears the selection only when the flag turns false, but asks for a
            // redraw on every change.
            CanGrabRegions = new(new PropertyCA<bool>(
                callback: (_, _, self) =>
                {
                    if (!self.Value)
                    {
                        _selectedRegions = null;
                        SelectedRegions.Set(Array.Empty<VertexAttribute>());
                    }
                    Target.RequestUpdate();
                }));
        }
        public CorelessMeshRenderer(D3DApp target, GeometryBlock b) : this(target)
        {
            ExtVertices = b.Vertices;
            ExtIndices = b.Indices;
        }
        protected override void DoRenderPossiblyTransparentParts()
        {
            SetMatrixConversion();
            DrawBuffers();
        }
        public void NormalizeGeometry()
        {
            // XYZ of the result is used as the centre and W as the bounding radius, so the mesh is
            // moved to the origin and then scaled until that radius is 66.66; a radius of 33.33
            // gives scale 2.
            var ms = ComputeCentroidAndRadiusSphere(Vertices.Select(v => v.Position));
            var centroid = ms.XYZ();
            var scale = 66.66f / ms.W;

            Transform(Matrix4x4.CreateTranslation(-centroid) * Matrix4x4.CreateScale(scale));
        }
        public void TransformAsShape(Vector3 a, Vector3 b, float r)
        {
            var m = TransformAs(a, b, r);
            World = m;
        }
        /// <summary>
        /// Scales X and Z by r and Y by the length of b−a, turns +Y toward b−a, then moves to a,
        /// applied in that order under System.Numerics row-vector multiplication. For a=(0,0,0),
        /// b=(0,0,5), r=2 the scale is (2,5,2) and +Y is turned onto +Z.
        /// </summary>
        public static Matrix4x4 TransformAs(Vector3 a, Vector3 b, float r)
        {
            var vd = b - a;
            var s = Matrix4x4.CreateScale(r, vd.Length(), r);
            var mr = RotateFromTo(Vector3.UnitY, vd);
            var tr = Matrix4x4.CreateTranslation(a);
            return s * mr * tr;
        }
        public bool ShortSerialization { get; set; }
        public bool HasAttachedAttributes()
        {
            return _attachedAttributes.Any();
        }
        /// <summary>
        /// Returns one attribute value per vertex, 0 where no range covers it; a range with either
        /// end outside the vertex array is skipped whole, and on overlap the later range wins.
        /// </summary>
        public int[] GetAttachedAttributesMap()
        {
            int numColoredVertices = Vertices.Length;
            var map = new int[numColoredVertices];
            foreach (var a in _attachedAttributes.Where(a => a.From >= 0 && a.From < numColoredVertices && a.To >= 0 && a.To < numColoredVertices))
            {
                Debug.Assert(a.From >= 0);
                Debug.Assert(a.To < numColoredVertices);

                for (int i = a.From; i <= a.To; i++)
                {
                    map[i] = a.Attribute;
                }
            }
            return map;
        }
        public int[] GetAttachedAttributesValues()
        {
            // With no attributes the result is a single 0, the same value the map gives uncovered
            // vertices; otherwise it holds the distinct values in first-seen order.
            if (!_attachedAttributes.Any())
                return new int[1];
            return _attachedAttributes.Select(attr => attr.Attribute).Distinct().ToArray();
        }
        public void SetAttachedAttributes(IEnumerable<VertexAttribute> attributes)
        {
            // Clearing happens first, so passing null leaves the list empty.
            _attachedAttributes.Clear();
            if (attributes == null)
            {
                return;
            }
            _attachedAttributes.AddRange(attributes);
        }
        public VertexAttribute[] GetAttachedAttributes()
        {
            return _attachedAttributes.ToArray();
        }
        /// <summary>
        /// Returns null when no delegate is set, nothing is hit, no vertex is near the hit or no
        /// attribute range covers it; otherwise the first range containing the hit vertex decides
        /// the text.
        /// </summary>
        public string ReactToHover()
        {
            var aid = AttributeInformation;
            if (aid == null)
            {
                return null!;
            }

            var r = GetFirstHit();
            if (r == null)
            {
                return null!;
            }

            int hitVertex = r.GetVertexClosestToHit();
            if (hitVertex < 0)
            {
                return null!;
            }

            var selectedAttribute = _attachedAttributes.FirstOrDefault(a => a.From <= hitVertex && hitVertex <= a.To);
            if (selectedAttribute == null)
            {
                return null!;
            }

            return aid(selectedAttribute.Attribute);
        }
        public bool HasAttachedRegions()
        {
            return _attachedRegions.Any();
        }
        /// <summary>
        /// Passing null empties the list and returns before touching the selection; otherwise an
        /// existing selection is dropped, because it refers to the replaced region objects.
        /// </summary>
        public void SetAttachedRegions(IEnumerable<VertexAttribute> regions)
        {
            _attachedRegions.Clear();
            if (regions == null)
            {
                return;
            }
            _attachedRegions.AddRange(regions);
            if (_selectedRegions != null)
            {
                _selectedRegions = null;
                SelectedRegions.Set(Array.Empty<VertexAttribute>());
                Target.RequestUpdate();
            }
        }
        public VertexAttribute[] GetAttachedRegions()
        {
            return _attachedRegions.ToArray();
        }
        /// <summary>
        /// Returns every index of the first region containing idx, e.g. region 10..14 and idx 12
        /// give [10,11,12,13,14]; the result is empty when no region contains idx.
        /// </summary>
        public int[] GetConnectedRegion(int idx)
        {
            if (_attachedRegions.Any())
            {
                var region = _attachedRegions.FirstOrDefault(a => a.From <= idx && idx <= a.To);
                if (region != null)
                    return Enumerable.Range(region.From, (region.To - region.From) + 1).ToArray();
            }
            return Array.Empty<int>();
        }
        public int[] GetSegmentationMapFromRegions()
        {
            return GetSegmentationMap(_attachedRegions);
        }
        public int[] GetSegmentationMapFromAttributes()
        {
            return GetSegmentationMap(_attachedAttributes);
        }
        /// <summary>
        /// Gives each vertex a dense segment id: distinct Attribute values are numbered 0,1,2 in
        /// first-seen order, so attributes 7,3,7 become 0,1,0. Uncovered vertices and the empty
        /// case get 0, and later ranges overwrite earlier ones.
        /// </summary>
        private int[] GetSegmentationMap(List<VertexAttribute> src)
        {
            var segmentationMap = new int[NumVertices];
            if (!src.Any())
            {
                return segmentationMap;
            }
            var ids = src.Select(r => r.Attribute).Distinct().ToArray();
            var remap = new Dictionary<int, int>();
            int i = 0;
            foreach(var id in ids)
            {
                remap.Add(id, i++);
            }

            foreach (var r in src)
            {
                var id = remap[r.Attribute];
                for (int j = r.From; j <= r.To; j++)
                {
                    segmentationMap[j] = id;
                }
            }
            return segmentationMap;
        }
        /// <summary>
        /// With regions attached, each region becomes one component listing its whole range, with
        /// no connectivity analysis; otherwise the base does the segmentation.
        /// </summary>
        public override List<int>[] SegmentMeshComponents()
        {
            if (_attachedRegions.Any())
            {
                Debug.WriteLine($"********* {this} had attached regions while SegmentMeshComponents() was called");
                return _attachedRegions.Select(r => Enumerable.Range(r.From, r.To - r.From + 1).ToList()).ToArray();
            }
            else
                return base.SegmentMeshComponents();
        }

        /// <summary>
        /// Rewrites the vertex Selected flags only when the selection array instance differs from
        /// the one last applied; null to null, or the same array again, skips the work.
        /// </summary>
        public override void PriorToRendering()
        {
            base.PriorToRendering();
            var selectedRegions = _selectedRegions;
            if (_highlightRegions == selectedRegions)
                return;
            _highlightRegions = selectedRegions;

            // Vertices holds structs, so each one is copied, changed and written back; all flags
            // are cleared before the selected ranges are set again.
            var vertices = Vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }
            if (selectedRegions != null)
            {
                foreach (var rg in selectedRegions)
                {
                    for (int j = rg.From; j <= rg.To; j++)
                    {
                        var jv = vertices[j];
                        jv.Selected = true;
                        vertices[j] = jv;
                    }
                }
            }
            UpdateVertexBufferForSelection();
        }

        /// <summary>
        /// In region mode a grab without Shift replaces the selection with the region under the
        /// cursor, or with nothing on a miss; with Shift that region is toggled in the existing
        /// selection. Region is returned even when nothing was hit, so the base grab never runs in
        /// this mode.
        /// </summary>
        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            if (CanGrabRegions.Value)
            {
                var ss = new HashSet<VertexAttribute>();
                if (source.IsShiftPressed && _selectedRegions != null)
                    ss.UnionWith(_selectedRegions);

                var r = GetFirstHit();
                if (r != null)
                {
                    int hitVertex = r.GetVertexClosestToHit();
                    if (hitVertex >= 0)
                    {
                        var region = _attachedRegions.FirstOrDefault(a => a.From <= hitVertex && hitVertex <= a.To);
                        if (region != null)
                        {
                            if (ss.Contains(region))
                            {
                                ss.Remove(region);
                            }
                            else
                            {
                                ss.Add(region);
                            }
                        }
                    }
                }
                // A fresh array instance lets PriorToRendering detect the change by reference.
                _selectedRegions = ss.ToArray();
                SelectedRegions.Set(_selectedRegions);
                Target.RequestUpdate();
                return EHitMedium.Region;
            }
            else
                return await base.MouseGrabStartAsync(source);
        }
        //! When appropriate flags are satisfied this function allows to release the current selection
        public void ReleaseSelection()
        {
            if (!CanGrabRegions.Value)
                return;

            // Setting null makes the next PriorToRendering clear every vertex flag.
            _selectedRegions = null;
            SelectedRegions.Set(Array.Empty<VertexAttribute>());
            Target.RequestUpdate();            
        }
        //! When appropriate flags are satisfied this function allows to merge selected regions into one
        public bool Merge()
        {
            var selectedRegions = SelectedRegions.Value;
            if (selectedRegions == null)
                return false;
            if (selectedRegions.Length < 2)
                return false;
            // The selection is read before it is released, and when region grabbing is on,
            // PriorToRendering then clears the Selected flags so they are not carried into the
            // reordered vertices.
            ReleaseSelection();
            PriorToRendering();

            Dictionary<int, int> changes = new();
            // The destination is the selected region with the smallest From; it keeps its place,
            // and its Attribute becomes the starting channel.
            int destinationFrom = Int32.MaxValue;
            foreach(var vs in selectedRegions)
            {
                destinationFrom = Math.Min(destinationFrom, vs.From);
            }
            int destinationTo = 0;
            int channel = 0;
            foreach (var vs in selectedRegions)
            {
                if (destinationFrom == vs.From)
                {
                    destinationTo = vs.To;
                    channel = vs.Attribute;
                }
            }
            // Vertices of the other selected regions are mapped, in selection order, to
            // consecutive slots after the destination's end.
            int nextVertex = destinationTo + 1;
            int totalPointsMerged = 0;
            foreach (var vs in selectedRegions)
            {
                if (destinationFrom != vs.From)
                {
                    for (int i = vs.From; i <= vs.To; i++)
                    {
                        changes.Add(i, nextVertex++);
                    }
                    totalPointsMerged += vs.To + 1 - vs.From;
                }
            }
            // Regions before the destination are left as they are; _attachedAttributes is indexed
            // by the same i, so both lists must have the same length and order.
            for (int i = 0; i < _attachedRegions.Count; i++)
            {
                var r = _attachedRegions[i];
                var a = _attachedAttributes[i];
                if (r.From == destinationFrom)
                {
                    _attachedRegions[i] = new(r.From, r.To + totalPointsMerged, channel);
                    _attachedAttributes[i] = new(a.From, a.To + totalPointsMerged, a.Attribute);
                }
                else if (r.From > destinationFrom)
                {
                    if (selectedRegions.Contains(r))
                    {
                        _attachedRegions[i] = null!;
                        _attachedAttributes[i] = null!;
                    }
                    else // these previous were just deleted, but we can take advantage of this condition 
                    {    // to move things before new vertices were appended
                        // A region already starting at the next free slot keeps its vertices and
                        // only gets a new channel; otherwise its vertices are mapped forward to
                        // the next free slots.
                        if (nextVertex == r.From)
                        {
                            _attachedRegions[i] = new(r.From, r.To, ++channel);
                            _attachedAttributes[i] = new(a.From, a.To, a.Attribute);
                            nextVertex = r.To + 1;
                        }
                        else
                        {
                            int nextVertexCopy = nextVertex;
                            for (int j = r.From; j <= r.To; j++)
                            {
                                changes.Add(j, nextVertex++);
                            }
                            _attachedRegions[i] = new(nextVertexCopy, nextVertex - 1, ++channel);
                            _attachedAttributes[i] = new(nextVertexCopy, nextVertex - 1, a.Attribute);
                        }
                    }
                }
            }

            // Entries marked null during the loop are dropped only now, so indices stayed aligned
            // while iterating.
            _attachedRegions.RemoveAll(r => r == null);
            _attachedAttributes.RemoveAll(r => r == null);
            Remap(changes);
            return true;
        }
        //! When appropriate flags are satisfied this function allows to split a selected region
        public bool Split()
        {
            var selectedRegions = SelectedRegions.Value;
            if (selectedRegions == null)
                return false;
            if (selectedRegions.Length != 1)
                return false;
            ReleaseSelection();
            PriorToRendering();

            var r = selectedRegions.First();
            
            // A temporary geometry holds just the region's vertices and the triangles whose first
            // index lies in the range, shifted to local indices starting at 0, so component
            // analysis sees only this region.
            Geometry fake = new(string.Empty, false);
            fake.Vertices.AddRange(Enumerable.Range(r.From, r.To - r.From + 1)
                                             .Select(rv => Vertices[rv]));
            var indices = (Indices as IList<int>).Chunk(3)
                                                 .Select(l => new Int3(l[0], l[1], l[2]))
                                                 .Where(f => r.From <= f.X && f.X <= r.To)
                                                 .Select(f => new Int3(f.X - r.From, f.Y - r.From, f.Z - r.From))
                                                 .ToList();
            fake.Indices.AddRange(indices.CombineUniformIntoArray(f => new[] { f.X, f.Y, f.Z }));

            var splits = fake.SplitIntoComponents(false);            
            if (splits.Count == 1)
            {
                return false;
            }
            List<VertexAttribute> newRegions = new();
            List<VertexAttribute> newAttributes = new();
            Dictionary<int, int> changes = new();
            int nextVertex = r.From;
            int channel = r.Attribute;
            foreach(var s in splits)
            {
                // The component's indices serve as its vertex set; each local vertex v is mapped
                // from v+r.From to the next slot, in set iteration order.
                var splitVertices = new HashSet<int>(s.Indices);
                int nextVertexCopy = nextVertex; // for the new VertexSelection
                foreach (var v in splitVertices)
                {
                    changes.Add(v + r.From, nextVertex++);
                }
                newRegions.Add(new(nextVertexCopy, nextVertex - 1, channel++));
                newAttributes.Add(new(nextVertexCopy, nextVertex - 1, _attachedAttributes[_attachedRegions.IndexOf(r)].Attribute));
            }
            // The new slots must end exactly at r.To; when the components do not account for every
            // vertex of the range, the method returns before any list is changed.
            if (nextVertex != r.To + 1)
            {
                RunningLog.Instance.WriteLine($"{nameof(Split)} *** The indexing of split did not converge");
                return false;
            }
            int shift = splits.Count - 1;
            int original = _attachedRegions.IndexOf(r);
            _attachedRegions.RemoveAt(original);
            _attachedAttributes.RemoveAt(original);
            // Only the Attributes of regions after the original are shifted to make room for the
            // extra channels; their ranges stay unchanged.
            for (int i = original; i < _attachedRegions.Count; i++)
            {
                var old = _attachedRegions[i];
                _attachedRegions[i] = new(old.From, old.To, old.Attribute + shift);
            }
            _attachedRegions.InsertRange(original, newRegions);
            _attachedAttributes.InsertRange(original, newAttributes);
            Remap(changes);
            return true;
        }
        /// <summary>
        /// Moves each vertex i to remap[i], or keeps it at i, rewrites every index the same way,
        /// then refills the buffers. The map must send the touched indices onto the same set of
        /// slots, because a slot that no vertex moves into stays a default Vertex.
        /// </summary>
        private void Remap(Dictionary<int, int> remap)
        {
            var vertices = new Vertex[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                int index = i;
                if (remap.ContainsKey(i))
                {
                    index = remap[i];
                }
                vertices[index] = Vertices[i];
            }
            var indices = new List<int>(Indices.Length);
            foreach (var i in Indices)
            {
                int index = i;
                if (remap.ContainsKey(i))
                {
                    index = remap[i];
                }
                indices.Add(index);
            }
            Vertices = vertices;
            Indices = indices.ToArray();            
            FillBuffers();
        }
    }
}
