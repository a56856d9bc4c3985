using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.LibEd
{
    /// <summary>
    /// Reviews the teethmaster that the export step wrote: the step only completes when every mesh
    /// file of the export stands in the project folder.
    /// </summary>
    public class TeethmasterReviewVM : ToolViewModelBase
    {
        /// <summary>
        /// The mesh files TeethmasterExportVM writes into the project folder.
        /// </summary>
        private static readonly string[] MeshFiles =
            ["Upper-occlusal.stl", "Lower-occlusal.stl", "Upper-gingiva.stl", "Lower-gingiva.stl", "Upper.stl", "Lower.stl"];

        public readonly UIPropertyS<bool> AllMeshes;

        public TeethmasterReviewVM(CtorArgs args) : base(args)
        {
            AllMeshes = new UIPropertyS<bool>(UID(nameof(AllMeshes)));
            AddCondition(AllMeshes);
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);
            if (!show)
                return;

            LTSFolder? folder = DataStorage.ProjectFolder.Value;
            bool all = folder is not null;
            foreach (string name in MeshFiles)
            {
                if (!all)
                    break;
                all = await folder!.TryGetFileAsync(name) is not null;
            }
            AllMeshes.Set(all);
        }
    }
}
