/*
 * Rebuilds the support-structure display of the print platform. ComputeSSAsync either fills lists
 * of sphere, cone and cylinder instances, materials and overhang glyphs through
 * AddSupportStructureAsync, or, when supports are disabled, resets the support values and builds
 * glyphs from the displayed overhangs. It then resets the united mesh to the pre-support geometry
 * and gives each instance list to a reused or newly created renderer. Renderers whose list is
 * empty are cleared, the glyphs go to UpdateOverhangGlyphRenderer, and SetTessellation runs last.
 */
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        public async Task ComputeSSAsync(List<SupportStructurePreset> runningPresets, SupportStructuresRequest req)
        {
            var src = MeshBeforeSupports;
            var dst = UnitedMesh.Value;

            // Returns before anything changes if either mesh is missing, so SupportsComputed and
            // every renderer keep their previous state.
            if (src == null) return;
            if (dst == null) return;

            var spheres = new List<MaterialSpheresRenderer.MaterialT>();
            var cones = new List<MaterialConesRenderer.MaterialT>();
            var cylinders = new List<MaterialCylindersRenderer.MaterialT>();
            var overhangGlyphs = new List<(System.Numerics.Vector4, System.Numerics.Vector4)>();
            var materials = new List<PerMaterial>();

            var app = Parent.Target;
            if (req.Enabled)
            {
                await AddSupportStructureAsync(spheres, cones, cylinders, overhangGlyphs, materials, runningPresets, req);
            }
            else
            {
                // Disabled path: SupportD and SupportMinD go to 0 and SupportLines is emptied, so
                // no supports remain.
                SupportD.Set(0);
                SupportMinD.Set(0);
                var zOffset = 0.05f;
                SupportLines.Clear();
                // Only overhang points with Z above 0.05 get a glyph, drawn from 3 units below the
                // point up to it. For example, (1,2,5) becomes (1,2,2,0.4) and (1,2,5,1).
                overhangGlyphs.AddRange(((IEnumerable<System.Numerics.Vector3>)DisplayedOverhangs.Source).Where(p => p.Z > zOffset)
                    .Select(s => (new System.Numerics.Vector4(s.X, s.Y, s.Z - 3f, 0.4f), new System.Numerics.Vector4(s.X, s.Y, s.Z, 1f))));
            }
            SupportsComputed.Set(req.Enabled);

            // The united mesh takes the vertices and indices of the pre-support mesh, and its
            // buffers are refilled before the style refresh.
            dst.ExtVertices = src.ExtVertices;
            dst.ExtIndices = src.ExtIndices;
            dst.FillBuffers();
            await dst.RefreshToStyle(new Style(true), true);
            // Every renderer receives the same material array.
            var ms = materials.ToArray();
            if (spheres.Any())
            {
                // An existing renderer is reused when present. The else branch sets it to null so
                // that stale supports vanish when no spheres were produced.
                var r = SupportStructuresSpheres.Value ?? new MaterialSpheresRenderer(app);
                r.SetMaterials(ms);
                r.SetInstances(spheres);
                r.MaterialInformation = MaterialInformation;
                await SupportStructuresSpheres.SetAsync(r);
                await r.RefreshToStyle(new Style(true), true);
            }
            else
            {
                await SupportStructuresSpheres.SetAsync(null);
            }
            if (cylinders.Any())
            {
                var r = SupportStructuresCylinders.Value ?? new MaterialCylindersRenderer(app);
                r.SetMaterials(ms);
                r.SetInstances(cylinders);
                r.MaterialInformation = MaterialInformation;
                await SupportStructuresCylinders.SetAsync(r);
                await r.RefreshToStyle(new Style(true), true);
            }
            else
            {
                await SupportStructuresCylinders.SetAsync(null);
            }
            if (cones.Any())
            {
                var r = SupportStructuresCones.Value ?? new MaterialConesRenderer(app);
                r.SetMaterials(ms);
                r.SetInstances(cones);
                r.MaterialInformation = MaterialInformation;
                await SupportStructuresCones.SetAsync(r);
                await r.RefreshToStyle(new Style(true), true);
            }
            else
            {
                await SupportStructuresCones.SetAsync(null);
            }
            await UpdateOverhangGlyphRenderer(overhangGlyphs);

            // Runs only after the mesh and every renderer have been updated.
            SetTessellation();
        }
        public async Task UpdateOverhangGlyphRenderer(List<(System.Numerics.Vector4, System.Numerics.Vector4)> overhangGlyphs)
        {
            // An empty list clears the glyph renderer instead of leaving old glyphs on screen.
            if (overhangGlyphs.Any())
            {
                var r = SupportStructuresOverhangGlyphs.Value ?? new GlyphsRenderer(Parent.Target);
                r.SetInstances(overhangGlyphs);
                await SupportStructuresOverhangGlyphs.SetAsync(r);
                await r.RefreshToStyle(new Style(true), true);
            }
            else
            {
                await SupportStructuresOverhangGlyphs.SetAsync(null);
            }
        }
    }
}
