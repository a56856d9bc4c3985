using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System.Collections.ObjectModel;

namespace Dental.CAD.ViewModels.CuTr;

//////////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Tool class to orient the imported meshes. This class is used to
/// control opacity of the individual meshes.
/// </summary>
public class CTTransformMeshesVM : MeshOrientationVMBase
{
	#region Variables

	public readonly UIPropertyS<bool> JawsLockedMode;
	public readonly UIPropertyS<bool> HasSingleChoice;
	public readonly UIPropertyS<bool> ShowSelectionPanel;

	#endregion

	#region Constructors

	public CTTransformMeshesVM() : this(CtorArgs.Default) { }

	public CTTransformMeshesVM(CtorArgs args) : base(args)
	{
		JawsLockedMode = new(UID(nameof(JawsLockedMode)), null);
		HasSingleChoice = new(UID(nameof(HasSingleChoice)), null);
		// The selection panel shows only when the jaws are not locked together and there is more
		// than one mesh to choose from.
		ShowSelectionPanel = new(UID(nameof(ShowSelectionPanel)),
			UIAutoCompute.Get(JawsLockedMode, HasSingleChoice, (a, b) => !a && !b));
	}

	#endregion

	#region Transform Objects Management

	public readonly ObservableCollection<TransformMeshItem> AllObjects = [];

	TransformMeshItem ToTransformItem(eDentalObject e)
	{
		// The checkbox callback re-renders the item and then refreshes its style, so the opacity
		// picks up the new choice.
		TransformMeshItem v = new(new UIPropertyCA<string>(defaultValue: e.DisplayName()), new AsyncUIPropertyCA<bool>(
			async (enforce, code, self) =>
			{
				// A callback whose owner is not a TransformMeshItem is ignored.
				if (self.Owner is not TransformMeshItem cast)
					return;
				else
				{
					await this.RefreshViewAsync(cast);
					await App.Current.D3DMain.RefreshStyleOfAsync(cast.DO);
				}
			}), e);

		return v;
	}

	/// <summary>
	/// Refresh visibility styles and style contributions
	/// </summary>
	async Task RefreshViewAsync(TransformMeshItem o)
	{
		if (ExtIsVisible.Value) // the VM is visible
		{
			// A mesh that becomes fully visible needs the whole view refreshed; otherwise only its
			// own renderer is reset.
			if (o.Value) // if the value gets initialized, it has to be rendered once. 
			{
				await this.RefreshViewAsync();
				return;
			}

			// Update the TransformMeshItem
			if (App.Current.D3DMain.GetRenderer<RendererBase>(o.DO) is RendererBase r)
			{
				ResetWorld(r);

				// update renderers tool object to reset the style
				if (HighlightPendingChanges)
				{
					// reset the style and restore it in one step
					r.CurrentToolObject = eToolObject.NULL;
					// Clearing the tool object first makes RefreshToStyle rebuild the style rather
					// than keep the current one.
					await r.RefreshToStyle();
				}
			}
		}
	}

	/// <summary>
	/// Only checked meshes from the list take part, plus everything in input slots 1 and 2; Union
	/// drops duplicates.
	/// </summary>
	protected override IEnumerable<eDentalObject> GetMeshes() =>
		 AllObjects
			.Where(o => o.Value)
			.Select(o => o.DO)
			.Union(ConvertInputSlot(1))
			.Union(ConvertInputSlot(2))
			.ToList();

	public override Style GetRefinedStyle(int slot, eDentalObject o)
	{
		switch (slot)
		{
			// Meshes not in the list count as checked and stay opaque; unchecked ones drop to 0.1
			// opacity but remain visible.
			case 0: return new(true) { Opacity = AllObjects.FirstOrDefault(d => d.DO == o)?.Value ?? true ? 1 : 0.1f };
			case 1:
			case 2: return Style.Invisible;
			default: return base.GetRefinedStyle(slot, o);
		}
	}

	public override Style GetRefinedStyle(eToolObject o) => (o is eToolObject.Tooth) ? new Style(true) : base.GetRefinedStyle(o);

	#endregion

	#region Execute Core Async

	protected override async Task<bool> ExecuteCoreAsync()
	{
		// The plane is reset only when the base step succeeded, and a failed plane update turns
		// the result false.
		bool status = await base.ExecuteCoreAsync();
		if (status)
		{
			// set invalid plane
			status &= await VisLib.Core.Tools.SetPlane(eDentalObject.Plane, new(System.Numerics.Vector3.UnitZ, 0), true).
				WaitUntilFinishedAndReportStatus();
		}

		return status;
	}

	#endregion

	#region Show/Hide Async

	public async override Task OnShowAsync()
	{
		await base.OnShowAsync();

		// Upper meshes come first, then lower, then all others; a mesh flagged both upper and
		// lower appears once.
		TransformMeshItem[] allObjects = [.. this.ConvertInputSlot(0).Select(ToTransformItem)];
		TransformMeshItem[] upperObjects = [.. allObjects.Where(o => o.DO.IsUpper())];
		TransformMeshItem[] lowerObjects = [.. allObjects.Where(o => o.DO.IsLower())];
		TransformMeshItem[] rest = [.. allObjects.Where(o => !o.DO.IsLower() && !o.DO.IsUpper())];

		// With fewer than two meshes there is nothing to choose, which also hides the selection
		// panel.
		HasSingleChoice.Set(allObjects.Length < 2);

		// ordering is not required for the segment selection toggles
		await AllObjects.SyncCollectionAsync(upperObjects.Union(lowerObjects).Union(rest));

		await RefreshViewAsync();

		// we need to enable the bite button because the betweentools and thisone are unknown to the visibility
		// map. At the same time, the list of tools of the state machine immediately changes when returning back
		// to the main view (could be a bug, anyway)
		CanOpenBite.UpdateSelfAndDependent();

		// show the jaw mode, if applicable
		JawsLockedMode.Set(StateMachine.Instance.TestAttribute("meshesregisteredtogether") && !HasSingleChoice.Value);
	}

	#endregion

	#region Validate

	/// <summary>
	/// Ensure that it is safe to open the CuTr on the selected meshes. It is always displayed in plane mode
	/// and thus plays nicely with unsegmented mesh files, so no worries about those.
	/// </summary>
	protected override async Task<bool> ValidateAsync()
	{
		// try to perform action
		EAppMode mode = Resources.AppModeProperty.Value;
		// The short-flow question is asked only in simple mode, and the answer decides whether the
		// model analysis steps run.
		if (mode == EAppMode.Simple && DataManager.Instance.AskShortFlow)
		{
			bool modelAnalyse = await MainViewModel.ConfirmationDialog(Resources.GetString("QuestionShortFlowTitle"), Resources.GetString("QuestionShortFlow"), new Dental.Utils.MVVM.DialogID());
			DataManager.Instance.ModelAnalysisStepsActive = modelAnalyse;
		}

		// our own validation
		return true;
	}

	#endregion

	#region Depend on

	/// <summary>
	/// Push the setting into all dependent frameworks and also forward the call to ToolViewModel.HighlightPendingChange,
	/// which does a rather basic update of polydata->alphamap, independent of the Style. 
	/// </summary>
	protected override bool HighlightPendingChanges => true;

	#endregion
}
