/*
 * View model for a 3D panel. It exposes display flags and commands for the selected object's
 * renderer, the region-selection tool, the brush size and the main view model's global action.
 * Most flags are derived from D3DApp, SelectedObjectRenderer, settings or the main view model
 * through AutoCompute, UIAutoCompute or type-safe chain helpers. Commands write changes back,
 * either as a Style passed to the selected renderer or as a new value for the app's
 * RegionVerticesSelection, and the derived flags then recompute from that source. Because the
 * constructor combines earlier-built properties, each property must be created before any property
 * that reads it.
 */
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLibPP.Application3D;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.CAD.ViewModels;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Core;
using Dental.Utils.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using EVerticesSelection = Dental.VisLibPP.Interaction.OnToothObject.EVerticesSelection;

namespace Dental.CAD
{
	public class D3DPanelVM : ViewModelBase
	{
		/// <summary>
		/// Host application. Both chain-based flags and commands read it. The region commands and
		/// RemoveObjectCmd dereference it with !, so it must be set before they run.
		/// </summary>
		public readonly Property<D3DApp?> D3DApp = new(null);
		/// <summary>
		/// Passed through AsyncRelayCommand.CA to the four object commands (analyze, reload,
		/// remove, hide). The style and region commands pass null there instead.
		/// </summary>
		public readonly Property<bool> ExtendedMeshCmds = new(null);
		/// <summary>
		/// Renderer of the selected object. The commands act on it directly, while the display
		/// flags read a filtered copy built in the constructor.
		/// </summary>
		public readonly Property<RendererBase?> SelectedObjectRenderer = new(null);

		public readonly UIPropertyS<bool> RendererMenu;
		public readonly UIPropertyS<bool> ExpertMode;
		public readonly UIPropertyS<bool> CADExpertMode;
		public readonly UIPropertyS<bool> RendererMenuExpertMode;
		public readonly UIPropertyS<bool> RendererMenuCADExpertMode;
		public readonly Property<bool> IsFlatOnly;
		public readonly UIPropertyS<bool> IsFilledMesh;
		public readonly UIPropertyS<bool> IsFlatMesh;
		public readonly UIPropertyS<bool> IsWireframe;
		public readonly UIPropertyS<bool> IsPointCloud;
		public readonly UIPropertyS<bool> ScalePointCloud;
		public readonly UIPropertyS<bool> IsOutline;
		public readonly UIProperty<bool> CanFlatMesh;
		public readonly UIPropertyS<bool> RegionMenu;
		public readonly UIPropertyS<bool> IsBrush;
		public readonly UIPropertyS<bool> IsLassoSL;
		public readonly UIPropertyS<bool> IsLassoNZ;
		public readonly UIPropertyS<bool> IsLassoEO;
		public readonly UIPropertyS<bool> IsStraightThrough;
		public readonly UIPropertyS<bool> IsBrushSizeVisible;
		public readonly UIPropertyS<int> BrushSize;
		public readonly UIPropertyS<bool> GlobalActionAvailable;
		public readonly UIPropertyC<string?> GlobalActionCaption;
		public readonly UIPropertyC<string?> GlobalActionHelp;

		/// <summary>
		/// Order matters here. UIAutoCompute.Get receives property objects, so RendererMenu and
		/// ExpertMode must exist before RendererMenuExpertMode, IsFilledMesh and IsFlatOnly before
		/// CanFlatMesh, and IsBrush and RegionMenu before IsBrushSizeVisible. Command lambdas that
		/// read later fields are safe because they run only when invoked.
		/// </summary>
		public D3DPanelVM()
		{
			// No computed source is given, so this flag holds plain UI state. RegionMenu is built
			// the same way.
			RendererMenu = new(UID(nameof(RendererMenu)), null);
			ExpertMode = new(UID(nameof(ExpertMode)), UIAutoCompute.Get(SettingsStoreCAD.ExpertModeProperty));
			// Because == binds tighter than &, this evaluates a & (b == EAppMode.CAD). It is true
			// only when expert mode is on and the app mode is CAD.
			CADExpertMode = new(UID(nameof(CADExpertMode)), UIAutoCompute.Get(SettingsStoreCAD.ExpertModeProperty, Resources.AppModeProperty, (a, b) => a & b == EAppMode.CAD));
			RendererMenuExpertMode = new(UID(nameof(RendererMenuExpertMode)), UIAutoCompute.Get(RendererMenu, ExpertMode, (a, b) => a & b));
			RendererMenuCADExpertMode = new(UID(nameof(RendererMenuCADExpertMode)), UIAutoCompute.Get(RendererMenu, CADExpertMode, (a, b) => a & b));
			// Two-way chain to the app's BrushSize. While D3DApp is null it reads 10.
			BrushSize = new(UID(nameof(BrushSize)), UITwoWayTypeSafeChain.Get(c => D3DApp.ChainValue(c)?.BrushSize.ChainValue(c) ?? 10));
			// Filters the selection for display. Sphere and point renderers give null, as does any
			// renderer whose object lacks the CorelessMesh flag unless it is a
			// CorelessMeshRenderer. A null result makes every style flag below read false.
			var renderer = new Property<RendererBase?>(AutoCompute.Get(SelectedObjectRenderer, r => r switch
			{
				null => null,
				SphereRenderer => null,
				PointRenderer => null,
				_ when !r.CurrentDentalObject.HasFlag(eDentalObject.CorelessMesh) && r is not CorelessMeshRenderer => null,
				_ => r,
			}));
			IsFlatOnly = new(AutoCompute.Get(renderer, r => r?.FlatOnly ?? false));

			// Opens the AnalyzeMeshViewModel tool for the selected object's CurrentDentalObject.
			// With no selection it returns a completed task.
			AnalyzeObjectCmd = new AsyncRelayCommand(new RCCA(null, nameof(AnalyzeObjectCmd), false, false, false, false), new AsyncRelayCommand.CA(true, ExtendedMeshCmds), () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<AnalyzeMeshViewModel>(null, SelectedObjectRenderer.Value.CurrentDentalObject));
			ReloadObjectCmd = new AsyncRelayCommand(new RCCA(null, nameof(ReloadObjectCmd), false, false, false, false), new AsyncRelayCommand.CA(true, ExtendedMeshCmds), () => SelectedObjectRenderer.Value?.ReloadAsync() ?? Task.CompletedTask);
			// Destroys the selected object through the app. The selection being non-null is the
			// only check, so D3DApp must be set whenever a selection exists.
			RemoveObjectCmd = new AsyncRelayCommand(new RCCA(null, nameof(RemoveObjectCmd), false, false, false, false), new AsyncRelayCommand.CA(true, ExtendedMeshCmds), () => (SelectedObjectRenderer.Value is null) ? Task.CompletedTask : D3DApp.Value!.SafeDestroyObjectAsync(SelectedObjectRenderer.Value.CurrentDentalObject, true));
			HideObjectCmd = new AsyncRelayCommand(new RCCA(null, nameof(HideObjectCmd), false, false, false, false), new AsyncRelayCommand.CA(true, ExtendedMeshCmds), () => SelectedObjectRenderer.Value?.RefreshToStyle(Style.Invisible, true) ?? Task.CompletedTask);

			// Each style command follows the same pattern. It sends a Style with only one flag
			// set, the negation of the displayed flag, and Opacity left null. For example, if
			// IsFilledMesh reads true, the Style carries ShowFilledMesh = false. The flag then
			// recomputes from the renderer. Since commands use the unfiltered selection, a
			// filtered-out renderer reads false and a toggle requests true.
			ShowFilledMeshCmd = new AsyncRelayCommand(new RCCA(null, nameof(ShowFilledMeshCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, ShowFilledMesh = !IsFilledMesh.Value }, true));
			IsFilledMesh = new(UID(nameof(IsFilledMesh)), UIAutoCompute.Get(renderer, r => r?.ShowFilledMesh ?? false));

			ShowWireframeCmd = new AsyncRelayCommand(new RCCA(null, nameof(ShowWireframeCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, ShowWireframe = !IsWireframe.Value }, true));
			IsWireframe = new(UID(nameof(IsWireframe)), UIAutoCompute.Get(renderer, r => r?.ShowWireframe ?? false));

			ShowPointCloudCmd = new AsyncRelayCommand(new RCCA(null, nameof(ShowPointCloudCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, ShowPointCloud = !IsPointCloud.Value }, true));
			IsPointCloud = new(UID(nameof(IsPointCloud)), UIAutoCompute.Get(renderer, r => r?.ShowPointCloud ?? false));

			// Flat shading can be enabled only when the filled mesh is shown and the renderer is
			// not FlatOnly. For example, filled true and FlatOnly false gives true, while filled
			// false gives false whatever FlatOnly is.
			CanFlatMesh = new(UID(nameof(CanFlatMesh)), UIAutoCompute.Get(IsFilledMesh, IsFlatOnly, (a, b) => a && !b));
			FlatShadingCmd = new AsyncRelayCommand(new RCCA(null, nameof(FlatShadingCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, FlatShading = !IsFlatMesh.Value }, true));
			IsFlatMesh = new(UID(nameof(IsFlatMesh)), UIAutoCompute.Get(renderer, r => r?.FlatShading ?? false));

			ScalePointCloudCmd = new AsyncRelayCommand(new RCCA(null, nameof(ScalePointCloudCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, ScalePointCloud = !ScalePointCloud.Value }, true));
			ScalePointCloud = new(UID(nameof(ScalePointCloud)), UIAutoCompute.Get(renderer, r => r?.ScalePointCloud ?? false));

			ShowOutlineCmd = new AsyncRelayCommand(new RCCA(null, nameof(ShowOutlineCmd), false, false, false, false), null, () => SelectedObjectRenderer.Value is null ? Task.CompletedTask : SelectedObjectRenderer.Value.RefreshToStyle(new Style { Opacity = null, ShowOutline = !IsOutline.Value }, true));
			IsOutline = new(UID(nameof(IsOutline)), UIAutoCompute.Get(renderer, r => r?.ShowOutline ?? false));

			RegionMenu = new(UID(nameof(RegionMenu)), null);
			// Each tool command keeps the current see-through choice. If IsStraightThrough is
			// true, the brush becomes BrushStraightThrough; otherwise it becomes BrushVisible. The
			// lasso commands choose between their two variants the same way.
			SetBrushCmd = new AsyncRelayCommand(new RCCA(null, nameof(SetBrushCmd), false, false, false, false), null, () => D3DApp.Value!.RegionVerticesSelection.SetAsync(IsStraightThrough.Value ? EVerticesSelection.BrushStraightThrough : EVerticesSelection.BrushVisible));
			// True for both the visible and the straight-through brush. Each lasso flag below
			// matches its own visible and straight-through pair in the same way.
			IsBrush = new(UID(nameof(IsBrush)), UITypeSafeChain.Get(c => D3DApp.ChainValue(c)?.RegionVerticesSelection.ChainValue(c) is EVerticesSelection.BrushVisible or EVerticesSelection.BrushStraightThrough));
			SetLassoSLCmd = new AsyncRelayCommand(new RCCA(null, nameof(SetLassoSLCmd), false, false, false, false), null, () => D3DApp.Value!.RegionVerticesSelection.SetAsync(IsStraightThrough.Value ? EVerticesSelection.LassoStraightThroughScanLine : EVerticesSelection.LassoVisibleScanLine));
			IsLassoSL = new(UID(nameof(IsLassoSL)), UITypeSafeChain.Get(c => D3DApp.ChainValue(c)?.RegionVerticesSelection.ChainValue(c) is EVerticesSelection.LassoVisibleScanLine or EVerticesSelection.LassoStraightThroughScanLine));
			SetLassoNZCmd = new AsyncRelayCommand(new RCCA(null, nameof(SetLassoNZCmd), false, false, false, false), null, () => D3DApp.Value!.RegionVerticesSelection.SetAsync(IsStraightThrough.Value ? EVerticesSelection.LassoStraightThroughNonZero : EVerticesSelection.LassoVisibleNonZero));
			IsLassoNZ = new(UID(nameof(IsLassoNZ)), UITypeSafeChain.Get(c => D3DApp.ChainValue(c)?.RegionVerticesSelection.ChainValue(c) is EVerticesSelection.LassoVisibleNonZero or EVerticesSelection.LassoStraightThroughNonZero));
			SetLassoEOCmd = new AsyncRelayCommand(new RCCA(null, nameof(SetLassoEOCmd), false, false, false, false), null, () => D3DApp.Value!.RegionVerticesSelection.SetAsync(IsStraightThrough.Value ? EVerticesSelection.LassoStraightThroughEvenOdd : EVerticesSelection.LassoVisibleEvenOdd));
			IsLassoEO = new(UID(nameof(IsLassoEO)), UITypeSafeChain.Get(c => D3DApp.ChainValue(c)?.RegionVerticesSelection.ChainValue(c) is EVerticesSelection.LassoVisibleEvenOdd or EVerticesSelection.LassoStraightThroughEvenOdd));
			// Flips between visible and straight-through while keeping the current tool, tested in
			// the order brush, scan-line lasso, then non-zero lasso. Any other case falls through
			// to the even-odd lasso. Trace: from LassoVisibleNonZero, IsStraightThrough is false
			// and IsLassoNZ is true, so the result is LassoStraightThroughNonZero.
			SwitchStraightThroughCmd = new AsyncRelayCommand(new RCCA(null, nameof(SwitchStraightThroughCmd), false, false, false, false), null, () =>
			{
				var value = IsStraightThrough.Value ?
				(IsBrush.Value ? EVerticesSelection.BrushVisible : IsLassoSL.Value ? EVerticesSelection.LassoVisibleScanLine : IsLassoNZ.Value ? EVerticesSelection.LassoVisibleNonZero : EVerticesSelection.LassoVisibleEvenOdd) :
				(IsBrush.Value ? EVerticesSelection.BrushStraightThrough : IsLassoSL.Value ? EVerticesSelection.LassoStraightThroughScanLine : IsLassoNZ.Value ? EVerticesSelection.LassoStraightThroughNonZero : EVerticesSelection.LassoStraightThroughEvenOdd);
				return D3DApp.Value!.RegionVerticesSelection.SetAsync(value, !true, true);
			});
			// See-through is derived from the selection mode: true for the brush and lasso
			// variants marked StraightThrough, so it has no state of its own and
			// stays in step with the chosen tool.
			IsStraightThrough = new(UID(nameof(IsStraightThrough)), UITypeSafeChain.Get(c => D3DApp.ChainValue(c)?.RegionVerticesSelection.ChainValue(c) is EVerticesSelection.LassoStraightThroughScanLine or EVerticesSelection.BrushStraightThrough or EVerticesSelection.LassoStraightThroughNonZero or EVerticesSelection.LassoStraightThroughEvenOdd));
			// The brush-size control shows only when the brush is the active tool and the region
			// menu flag is on.
			IsBrushSizeVisible = new(UID(nameof(IsBrushSizeVisible)), UIAutoCompute.Get(IsBrush, RegionMenu, (a, b) => a & b));
			// Available only when the main view model supports drag and drop and currently has a
			// global action view model.
			GlobalActionAvailable = new(UID(nameof(GlobalActionAvailable)), UIAutoCompute.Get(App.Current.MainViewModel.SupportDragNDrop, App.Current.MainViewModel.GlobalVM, (a, b) => a && b is not null));
			// The menu caption key is preferred, and the button caption key is used when it is
			// null or empty. The chosen key is resolved through Resources.GetString. With no
			// global view model, the caption is an empty string.
			GlobalActionCaption = new(UID(nameof(GlobalActionCaption)), UITypeSafeChain.Get(c =>
			{
				var vm = App.Current.MainViewModel.GlobalVM.ChainValue(c);
				if (vm is not null)
				{
					var captionKey = vm.GlobalActionMenuCaption;
					if (string.IsNullOrEmpty(captionKey))
						captionKey = vm.GlobalActionButtonCaption.ChainValue(c);
					return Resources.GetString(captionKey);
				}
				else
					return string.Empty;
			}), false);
			// Resolves the global view model's button help key. Unlike the caption, it returns
			// null when there is no global view model.
			GlobalActionHelp = new(UID(nameof(GlobalActionHelp)), UITypeSafeChain.Get(c =>
			{
				if (App.Current.MainViewModel.GlobalVM.ChainValue(c) is { } globalActionVM)
					return Resources.GetString(globalActionVM.GlobalActionButtonHelp.ChainValue(c));
				else
					return null;
			}), false);
			// Runs the current global view model's action, or returns a completed task when none
			// is set.
			GlobalActionCmd = new AsyncRelayCommand(RCCA(nameof(GlobalActionCmd), false, false, false, false), default, () => App.Current.MainViewModel.GlobalVM.Value?.GlobalActionAsync() ?? Task.CompletedTask);
		}

		/// <summary>
		/// Command properties are get-only and assigned once, in the constructor above.
		/// </summary>
		public IRelayCommand AnalyzeObjectCmd { get; }
		public IRelayCommand ReloadObjectCmd { get; }
		public IRelayCommand RemoveObjectCmd { get; }
		public IRelayCommand HideObjectCmd { get; }
		public IRelayCommand ShowFilledMeshCmd { get; }
		public IRelayCommand ShowWireframeCmd { get; }
		public IRelayCommand ShowPointCloudCmd { get; }
		public IRelayCommand FlatShadingCmd { get; }
		public IRelayCommand ScalePointCloudCmd { get; }
		public IRelayCommand ShowOutlineCmd { get; }
		public IRelayCommand SetBrushCmd { get; }
		public IRelayCommand SetLassoSLCmd { get; }
		public IRelayCommand SetLassoNZCmd { get; }
		public IRelayCommand SetLassoEOCmd { get; }
		public IRelayCommand SwitchStraightThroughCmd { get; }
		public IRelayCommand GlobalActionCmd { get; }
	}
}
