/*
 * Runs mesh relaxing as a modify-mesh step with a single iteration-count parameter. The parameter
 * is registered with the base class, and any change to it triggers CallbackForParametersAsync.
 * Process runs the native relaxMesh on the destination object, either on the whole mesh or only on
 * the vertices selected on the source object. The before and after hooks write vertex counts and
 * file sizes into EditingInfo.
 */
using System.Collections.Generic;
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
    public class MeshRelaxingViewModel : ModifyMeshViewModeBase
    {
        private readonly SingleRangeParameter _iterations;

        public MeshRelaxingViewModel()
            : this(CtorArgs.Default)
        {
        }

        public MeshRelaxingViewModel(CtorArgs args)
            : base(args)
        {
            // Unit is empty because the value is a plain count. Process casts it to uint for
            // relaxMesh.
            _iterations = new SingleRangeParameter(DefaultPrefix(args)+"@MeshRelax_IterationsParamName", 1, 10, 1, 1) { Unit = "" };
            _iterations.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_iterations);
        }

        public override string HelpID => "VM_MeshRelax";

        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("SymbolImage_MeshRelax");
        }

        protected override void UpdateMeshInfoBefore(RendererBase src)
        {
            int vs = src.NumVertices;
            // Relaxing does not change the vertex count, so vs fills both the old and new count
            // slots of the shared decimate text. If NumVertices is 0, the float ratio becomes
            // infinity or NaN instead of throwing.
            EditingInfo.Set(Resources.GetString("MeshDecimate_Before", vs, src.GetFileSizeInMB(), vs, AssessFileSizeInMB(vs, (float)src.ExtIndices.Length / vs)));
        }

        protected override bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst)
        {
            var ooSrc = src.CurrentDentalObject;
            // The selection is read from the source object, but the edit is applied to the
            // destination object.
            HashSet<int> sele = D3DApp.GetVertexSelectionLater(ooSrc);

            uint iter = (uint)_iterations.Value;
            var ooDst = dst.CurrentDentalObject;
            // A null or empty selection means the whole mesh is relaxed.
            if (sele == null || sele.Count == 0)
                return t.FailTaskIf(Core3D.relaxMesh((ulong)ooDst, iter), "relaxMesh", ooDst);
            else
            {
                // The native overload takes an int array, so the set is copied out in its own
                // enumeration order.
                int[] vertices = new int[sele.Count];
                sele.CopyTo(vertices);

                return t.FailTaskIf(Core3D.relaxMesh((ulong)ooDst, iter, vertices), "relaxMesh", ooDst);
            }
        }

        protected override void UpdateMeshInfoAfter(RendererBase dst, RendererBase src)
        {
            // Missing renderers clear the info text instead of formatting it from null.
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
        /// Adds a fixed 80 bytes to 16 bytes (four floats) per estimated index. For example, 10,000
        /// vertices with a ratio of 6 gives 80 + 960,000 = 960,080 bytes, which is about 0.92 MB.
        /// </summary>
        private static float AssessFileSizeInMB(int vs, float vertex2indexRatio)
        {
            return (80 + vs * vertex2indexRatio * sizeof(float) * 4) / 1024 / 1024;
        }
    }
}
