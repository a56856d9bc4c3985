/*
 * Smooths a mesh as a modify-mesh step, with strength and preservation percentages that trigger
 * reprocessing when they change. Process turns strength into an iteration count and preservation
 * into a fraction. It then calls the native scale-dependent smoothMesh on the destination object,
 * either for the whole mesh or only for the vertices selected on the source object. The before and
 * after texts are fixed resource strings with no counts.
 */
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
    public class MeshSmoothingViewModel : ModifyMeshViewModeBase
    {
        private readonly SingleRangeParameter _strength;
        private readonly SingleRangeParameter _preservation;

        public MeshSmoothingViewModel()
            : this(CtorArgs.Default)
        {
        }

        public MeshSmoothingViewModel(CtorArgs args)
            : base(args)
        {
            var percent = Resources.GetString("Unit_PCT");

            // Both parameters are percentages and are divided by 100 in Process.
            _strength = new SingleRangeParameter(DefaultPrefix(args)+"@MeshSmoothing_StrengthName", 0, 100, 70, 10) { Unit = percent };
            _strength.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_strength);

            _preservation = new SingleRangeParameter(DefaultPrefix(args)+"@MeshSmoothing_PreservationName", 0, 100, 70, 10) { Unit = percent };
            _preservation.ValueChangedAsync.Add(async s => await CallbackForParametersAsync(s.Hold));
            RegisterParameter(_preservation);
        }

        public override string HelpID => "VM_MeshSmooth";

        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("SymbolImage_MeshSmooth");
        }

        protected override void UpdateMeshInfoBefore(RendererBase src)
        {
            // Smoothing gets no size estimate, only a fixed message.
            EditingInfo.Set(Resources.GetString("MeshSmoothing_Before"));
        }

        protected override bool Process(DispatchedParallelTask t, RendererBase src, RendererBase dst)
        {
            var ooSrc = src.CurrentDentalObject;
            // The selection comes from the source object, while the smoothing runs on the
            // destination object.
            var sele = D3DApp.GetVertexSelectionLater(ooSrc);

            float strength = _strength.Value / 100.0f;
            float preservation = _preservation.Value / 100.0f;
            // 100 is the iteration count at full strength, which strength scales down.
            int iterations = 100;

            var ooDst = (ulong)dst.CurrentDentalObject;
            // Example: strength 70 gives 0.7 × 100 = 70 iterations, and strength 0 gives 0, which
            // is raised to 1. So at least one pass always runs, and the float result is truncated
            // to int.
            int secIterations = (int)System.Math.Max(iterations * strength, 1);
            // A null or empty selection smooths the whole mesh. Otherwise only the listed vertices
            // are passed.
            if (sele == null || sele.Count == 0)
                return t.FailTaskIf(Core3D.smoothMesh(ooDst, preservation, secIterations, (int)Dental.VisLibPP.Core.eAlgorithmType.SCALE_DEPENDENT), nameof(Core3D.smoothMesh), dst.CurrentDentalObject);
            else
            {
                // The native overload takes the selection as an int array.
                int[] vertices = new int[sele.Count];
                sele.CopyTo(vertices);

                return t.FailTaskIf(Core3D.smoothMesh(ooDst, preservation, secIterations, (int)Dental.VisLibPP.Core.eAlgorithmType.SCALE_DEPENDENT, vertices), nameof(Core3D.smoothMesh), dst.CurrentDentalObject);
            }
        }

        protected override void UpdateMeshInfoAfter(RendererBase dst, RendererBase src)
        {
            // Missing renderers clear the info text.
            if (src == null || dst == null)
            {
                EditingInfo.Set(string.Empty);
            }
            else
            {
                EditingInfo.Set(Resources.GetString("MeshSmoothing_After"));
            }
        }
    }
}
