/*
 * Remeshes a mesh toward a target vertex count as a modify-mesh step. Four registered parameters
 * each trigger CallbackForParametersAsync when they change: a quality level, a percentage factor,
 * a boundary flag and a solid flag. UpdateMeshInfoBefore predicts the new vertex count and size
 * from the factor. Process turns the parameters into native remesh arguments, for the whole mesh
 * or for the source object's selected vertices. UpdateMeshInfoAfter reports the actual counts and
 * sizes.
 */
using System.Collections.Generic;
using System.Linq;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLib.Models;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Core3D = Core3D_WinRT.API;

namespace Dental.CAD.ViewModels
{
    public class MeshRemeshViewModel : ModifyMeshViewModeBase
    {
        private readonly ListParameter<string> _quality;
        private readonly SingleRangeParameter _factor;
        private readonly BoolValueParameter _boundary;
        private readonly BoolValueParameter _solid;

        public MeshRemeshViewModel()
            : this(CtorArgs.Default)
        {
        }

        public MeshRemeshViewModel(CtorArgs args)
            : base(args)
        {
            // The labels are localized. The middle label is both a list item and the default
            // choice.
            var percent = Resources.GetString("Unit_PCT");
            var low = Resources.GetString("Value_Low");
            var middle = Resources.GetString("Value_Middle");
            var high = Resources.GetString("Value_High");

            // Process uses the chosen entry's list index, not its label text.
            _quality = new ListParameter<string>(DefaultPrefix(args)+"@MeshRemesh_QualityFactorName", middle, new List<string> { low, middle, high });
            _quality.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_quality);

            // The value is a percentage, and both hooks divide it by 100 to get a quota.
            _factor = new SingleRangeParameter(DefaultPrefix(args)+"@MeshRemesh_FactorParamName", 10, 1000, 100, 10) { Unit = percent };
            _factor.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_factor);

            _boundary = new BoolValueParameter(DefaultPrefix(args)+"@MeshRemesh_BoundaryParamName", true);
            _boundary.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_boundary);

            _solid = new BoolValueParameter(DefaultPrefix(args)+"@MeshRemesh_SolidParamName", true);
            _solid.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_solid);
        }

        public override string HelpID => "VM_MeshRemesh";

        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("SymbolImage_MeshRemesh");
        }

        protected override void UpdateMeshInfoBefore(RendererBase src)
        {
            // Example: 5,000 vertices at factor 40 gives quota 0.4 and 2,000 new vertices.
            float quota = _factor.Value / 100.0f;
            int oldVS = src.NumVertices;
            int newVS = (int)(oldVS * quota);
            // The estimate is clamped to at least 10 and at most the current count. So factor 250
            // on 5,000 vertices shows 5,000, and a mesh with fewer than 10 vertices shows its own
            // count. The clamping affects only this displayed estimate, because Process computes
            // its own target.
            newVS = System.Math.Max(newVS, 10);
            newVS = System.Math.Min(newVS, oldVS);

            // The ratio uses the old vertex count, so the size estimate assumes the
            // index-to-vertex proportion stays the same.
            EditingInfo.Set(Resources.GetString("MeshDecimate_Before", oldVS,
                                                               src.GetFileSizeInMB(),
                                                               newVS,
                                                               AssessFileSizeInMB(newVS, (float)src.ExtIndices.Length / oldVS)));
        }

        protected override bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst)
        {
            var ooSrc = src.CurrentDentalObject;
            HashSet<int> sele = D3DApp.GetVertexSelectionLater(ooSrc);

            float quota = _factor.Value / 100.0f;
            int oldVS = src.NumVertices;
            // The target is the unclamped product, for example 5,000 times 0.4 gives 2,000.
            uint target = (uint)(oldVS * quota);
            // The native quality code is 8 plus the list index of the chosen entry.
            uint quality = (uint)(8 + _quality.Index());
            // The boundary flag goes to the native call as 0 or 1 instead of a bool.
            uint boundary = 0;
            if (_boundary.Value)
                boundary = 1;

            var ooDst = dst.CurrentDentalObject;
            // The whole-mesh overload gets the solid flag and the absolute target count. The
            // selection overload gets the quota instead and no solid flag.
            if (sele == null || sele.Count == 0)
                return t.FailTaskIf(Core3D.remesh((ulong)ooDst, quality, _solid.Value, boundary, target), "remesh", ooDst);
            else
            {
                // The selected vertex set is copied into the int array that the selection overload
                // expects.
                int[] vertices = new int[sele.Count];
                sele.CopyTo(vertices);

                return t.FailTaskIf(Core3D.remesh((ulong)ooDst, quality, boundary, quota, vertices), "remesh", ooDst);
            }
        }

        protected override void UpdateMeshInfoAfter(RendererBase dst, RendererBase src)
        {
            // Missing renderers leave an empty info text.
            if (src == null || dst == null)
            {
                EditingInfo.Set(string.Empty);
            }
            else
            {
                EditingInfo.Set(Resources.GetString("MeshDecimate_After", src.NumVertices, src.GetFileSizeInMB(), dst.NumVertices, dst.GetFileSizeInMB()));
            }
        }

        /// <summary>
        /// Uses the same estimate as the relaxing view: 80 bytes plus 16 bytes per estimated index,
        /// converted to megabytes.
        /// </summary>
        private static float AssessFileSizeInMB(int vs, float vertex2indexRatio)
        {
            return (80 + vs * vertex2indexRatio * sizeof(float) * 4) / 1024 / 1024;
        }
    }
}
