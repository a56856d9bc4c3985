using Dental.CAD.Logic.LibEd;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.LibEd
{
    /// <summary>
    /// Shows the teethmaster and cover meshes the export wrote into the project folder, read-only,
    /// so they can be checked before going on. The step can only be finished when both teethmaster
    /// meshes are there.
    /// </summary>
    public class TeethmasterReviewVM : ToolViewModelBase
    {
        private readonly AsyncProperty<RendererBase> _teethmasterU;

        private readonly AsyncProperty<RendererBase> _teethmasterL;

        private readonly AsyncProperty<RendererBase> _coverU;

        private readonly AsyncProperty<RendererBase> _coverL;

        public readonly UIPropertyS<bool> AllMeshes;

        public TeethmasterReviewVM(CtorArgs ctorArgs) : base(ctorArgs)
        {
            _teethmasterU = ReadonlyMesh(() => _teethmasterU, eToolObject.P38_Teethmaster_Upper);
            _teethmasterL = ReadonlyMesh(() => _teethmasterL, eToolObject.P39_Teethmaster_Lower);
            _coverU = ReadonlyMesh(() => _coverU, eToolObject.P94_Cover);
            _coverL = ReadonlyMesh(() => _coverL, eToolObject.P94_Cover);

            AllMeshes = new UIPropertyS<bool>(UID(nameof(AllMeshes)), UITypeSafeChain.Get<bool>(c =>
                _teethmasterU.ChainValue(c) is not null
             && _teethmasterL.ChainValue(c) is not null));
            AddCondition(AllMeshes);
        }

        private static AsyncProperty<RendererBase> ReadonlyMesh(System.Func<AsyncProperty<RendererBase>> self, eToolObject o)
        {
            return new AsyncProperty<RendererBase>(new AsyncPropertyCA<RendererBase>(Dental.VisLib.Extensions.GetRendererPropertyCallback(self, true, n =>
            {
                n.CurrentToolObject = o;
                n.Readonly = true;
                return n.RefreshToStyle(Style.Visible, false);
            }, false)));
        }

        private static async Task SetMeshAsync(LTSFile f, AsyncProperty<RendererBase> dstP)
        {
            if (f is null)
            {
                _ = await dstP.SetAsync(null, false);
                return;
            }

            var target = App.Current.D3DMain;
            var r = await target.GeometryManager.ReadAsync<CorelessMeshRenderer>(f.Path, target, () => new CorelessMeshRenderer(target), false);
            _ = await dstP.SetAsync(r, false);
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            var folder = DataStorage.ProjectFolder.Value;
            if (show && folder is not null)
            {
                LTSFile upper = null;
                LTSFile lower = null;
                LTSFile upperCover = null;
                LTSFile lowerCover = null;
                foreach (var type in GeometryManager.EnumSupportedExtensions().ToArray())
                {
                    upper ??= await folder.TryGetFileAsync("Upper" + type);
                    lower ??= await folder.TryGetFileAsync("Lower" + type);
                    upperCover ??= await folder.TryGetFileAsync("Upper-cover" + type);
                    lowerCover ??= await folder.TryGetFileAsync("Lower-cover" + type);
                }

                await SetMeshAsync(upper, _teethmasterU);
                await SetMeshAsync(lower, _teethmasterL);
                await SetMeshAsync(upperCover, _coverU);
                await SetMeshAsync(lowerCover, _coverL);
            }
            else
            {
                _ = await _teethmasterU.SetAsync(null, false);
                _ = await _teethmasterL.SetAsync(null, false);
                _ = await _coverU.SetAsync(null, false);
                _ = await _coverL.SetAsync(null, false);
            }
        }
    }
}
