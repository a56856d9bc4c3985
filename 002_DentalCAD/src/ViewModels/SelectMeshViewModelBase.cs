/*
 * Lists meshes for editing and keeps their styling, selection and saving in step with the chosen
 * entry. Showing the tool fills Objects from input slot 0. It also copies eligible scene renderers
 * into newly created core mesh objects, tracked in CreatedObjects, and stores each listed handle's
 * state-machine time in TimeStamps. Changing EditingIndex restyles every renderer and retargets
 * vertex selection. Hiding the tool saves changed meshes if SaveOnExit is set, then saves and
 * destroys the created copies. SaveMeshAsync treats a handle whose time still matches its stored
 * TimeStamps entry as unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using static Dental.Utils.Extensions;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Extensions = Dental.VisLibPP.Extensions;
using Extensions2 = Dental.VisLibPP.Extensions2;

namespace Dental.CAD.ViewModels;

public class SelectMeshViewModelBase : StaticallyActivatedToolViewModelBase<eDentalObject>
{
	protected string LastOperation = null;

	public readonly ObservableCollection<FileListElement> Objects = new ();

	/// <summary>
	/// A value of -1 means nothing is selected; changes run EditingIndexAsync through the callback
	/// built from Objects.
	/// </summary>
	public readonly AsyncUIPropertyS<int> EditingIndex;

	protected readonly IndexCollectionHelperC<FileListElement> EditingIndexHelper;

	public readonly UIProperty<bool> HistoryEnabled;

	/// <summary>
	/// Captured in BeforeActivationAsync and reapplied after OnReactivationAsync reloads the list.
	/// </summary>
	private int _reactivationIndex = -1;

	/// <summary>
	/// Raised by SaveMeshAsync after each save, including when no file was written, before
	/// OnSavingObject.
	/// </summary>
	public static readonly AsyncEventHandler<RendererBase> OnSavingRenderer = new ();

	public static readonly AsyncEventHandler<eDentalObject> OnSavingObject = new ();

	/// <summary>
	/// Styled together with the listed meshes in SetUIAsync, and disposed and cleared when the tool
	/// hides.
	/// </summary>
	protected readonly List<DentalMeshRenderer> AdditionalRenderers = new ();

	/// <summary>
	/// When false, SetVisualPropertiesAsync leaves Unused and ActiveSelection untouched and only
	/// sets position and refreshes the style.
	/// </summary>
	protected bool UseAdvancedRendererStyles = true;

	/// <summary>
	/// True only for the three app modes matched in the constructor; enables saving every listed
	/// mesh on hide.
	/// </summary>
	protected readonly bool SaveOnExit;

	/// <summary>
	/// Maps a scene renderer to the mesh handle created from its geometry; a pair is saved, removed
	/// from slot 0 and destroyed once its renderer leaves the set passed to
	/// SyncAdditionalEntriesAsync.
	/// </summary>
	protected readonly Dictionary<RendererBase, eDentalObject> CreatedObjects = new ();

	/// <summary>
	/// Baseline time per listed handle; a handle whose time still matches is skipped by
	/// SaveMeshAsync. Cleared on hide.
	/// </summary>
	protected readonly Dictionary<eDentalObject, long> TimeStamps = new ();

	public SelectMeshViewModelBase (CtorArgs args) : base (args)
	{
		HistoryEnabled = new UIProperty<bool> (UID (nameof (HistoryEnabled)), UIAutoCompute.Get (FeatureManager.HistoryFeature));
		SaveOnExit = Dental.Utils.Resources.AppModeProperty.Value switch {
			Dental.Utils.Core.EAppMode.PrintStudioStandAlone => true,
			Dental.Utils.Core.EAppMode.PRS => true,
			Dental.Utils.Core.EAppMode.PartialFramework => true,
			_ => false
		};
		EditingIndex = new AsyncUIPropertyS<int> (UID (nameof (EditingIndex)), Objects.GetCA (async (_, _) => await EditingIndexAsync ()));
		EditingIndexHelper = Objects.BindIndexAndCollectionC (EditingIndex);
		// Shows the selected renderer's vertex count and file size in MB, or the no-mesh text when
		// the selection has no DentalMeshRenderer; UpdateEditingMeshInfo forces a recompute.
		EditingMeshInfo = new UIPropertyC<string> (UID (nameof (EditingMeshInfo)), UIAutoCompute.Get (EditingIndexHelper.Selected.Value, e => App.Current.D3DMain.GetRenderer <DentalMeshRenderer> (e?.ObjectHandle ?? eDentalObject.Null) switch {
			null => Dental.Utils.Resources.GetString ("MeshEditor_NoMesh"),
			var r => Dental.Utils.Resources.GetString ("MeshEditor_Mesh", r.ExtVertices.Length, r.GetFileSizeInMB ())
		}));
	}

	public override async Task OnVisibilityChanged (bool show)
	{
		if (show)
		{
			// Subscribed only while visible, so graphics changes reapply styles only for a shown
			// tool.
			App.Current.D3DMain.GraphicsSettingsChanged += D3DMain_GraphicsSettingsChanged;
		}
		else
		{
			App.Current.D3DMain.GraphicsSettingsChanged -= D3DMain_GraphicsSettingsChanged;
		}
		if (show)
		{
			await ReloadObjectsListAsync ();
		}
		else
		{
			if (SaveOnExit)
			{
				var failed = new List<string> ();

				foreach (var o in Objects)
				{
					var h = o.ObjectHandle;
					// Created copies are skipped here because the empty sync below saves and
					// destroys each of them.
					if (CreatedObjects.Any (p => p.Value == h))
					{
						continue;
					}
					var r = App.Current.D3DMain.GetRenderer<RendererBase> (h);
					if (null == r)
					{
						continue;
					}
					if (!await SaveMeshAsync (h, r))
					{
						failed.Add (r.DataPath);
					}
				}

				// All failed paths are reported in one dialog rather than one per mesh.
				await DisplayFailureWarningAsync (failed);
			}
			await SetUIAsync (null);
			// Set without the callback so EditingIndexAsync does not run against the list being
			// cleared next.
			await EditingIndex.SetAsync (-1, callCallback: false);
			Objects.UIClear ();
			// An empty target set makes every CreatedObjects pair count as stale, so each is saved
			// and destroyed.
			await SyncAdditionalEntriesAsync (Array.Empty<RendererBase> ());
			foreach (var r in AdditionalRenderers)
			{
				await r.DisposeAsync ();
			}
			AdditionalRenderers.Clear ();
		}
		if (show)
		{
			if (!ActivationData.HasValue)
			{
				// With no activation data the first entry is selected.
				await EditingIndex.SetAsync (0, true);
			}
		}
		else
		{
			await App.Current.D3DMain.VertexSelectionMethod.SetAsync (D3DApp.EVertexSelectionMethod.NoSelection, false);
		}

		if (!show)
		{
			TimeStamps.Clear ();
		}

		await base.OnVisibilityChanged (show);
	}

	private void D3DMain_GraphicsSettingsChanged (object sender, EventArgs e)
	{
		// Not awaited, so an event handler can start the async restyle.
		AsyncTasks.FireAndForget (SetUIAsync (EditingMesh));
	}

	public UIPropertyC<string> EditingMeshInfo
	{ get; }

	public void UpdateEditingMeshInfo ()
	{
		EditingMeshInfo.UpdateSelfAndDependent ();
	}

	protected FileListElement EditingElement
	{
		get
		{ return EditingIndexHelper.GetValue (); }
	}

	protected DentalMeshRenderer EditingMesh
	{
		get
		{ return App.Current.D3DMain.GetRenderer <DentalMeshRenderer> (EditingElement?.ObjectHandle ?? eDentalObject.Null); }
	}

	/// <summary>
	/// A negative index clears the selection styling; otherwise the current mesh is used, which may
	/// still be null if its handle has no DentalMeshRenderer.
	/// </summary>
	protected async Task EditingIndexAsync ()
	{
		if (EditingIndex.Value < 0)
		{
			await SetUIAsync (null);
		}
		else
		{
			await SetUIAsync (EditingMesh);
		}

		await OnEditingIndexChangedAsync ();
	}

	protected virtual Task OnEditingIndexChangedAsync () => Task.CompletedTask;

	protected virtual async Task SetUIAsync (RendererBase r)
	{
		// Snapshot taken because the loop awaits and the collection could change meanwhile.
		var os = Objects.ToArray ();

		foreach ( var o in os )
		{
			var subR = App.Current.D3DMain.GetRenderer <DentalMeshRenderer> (o.ObjectHandle);
			if (null == subR)
			{
				continue;
			}
			await SetVisualPropertiesAsync (subR);
		}

		foreach ( var subR in AdditionalRenderers )
		{
			await SetVisualPropertiesAsync (subR);
		}

		App.Current.D3DMain.VertexSelectionDO.Set (r == null ? eDentalObject.Null : r.CurrentDentalObject, false);
	}

	/// <summary>
	/// Three cases: the selected renderer becomes active, all renderers look neutral when nothing
	/// is selected, and others are marked unused when something else is selected.
	/// </summary>
	protected virtual async Task SetVisualPropertiesAsync (DentalMeshRenderer r)
	{
		if (null == r)
		{
			return;
		}

		var selection = EditingElement?.ObjectHandle ?? eDentalObject.Null;
		var o = r.CurrentDentalObject;
		if (o == selection)
		{
			if (UseAdvancedRendererStyles)
			{
				await r.Unused.SetAsync (false, false);
				await r.ActiveSelection.SetAsync (true, false);
			}
			r.Position = ERendererPosition.Global;
			await r.RefreshToStyle (null, false);
		}
		else
		{
			if (selection.IsNull ())
			{
				if (UseAdvancedRendererStyles)
				{
					await r.ActiveSelection.SetAsync (false, false);
					await r.Unused.SetAsync (false, false);
				}
				r.Position = ERendererPosition.Global;
				await r.RefreshToStyle (null, false);
			}
			else
			{
				if (UseAdvancedRendererStyles)
				{
					await r.ActiveSelection.SetAsync (false, false);
					await r.Unused.SetAsync (true, false);
				}
				r.Position = ERendererPosition.Global;
				await r.RefreshToStyle (null, false);
			}
		}
	}

	/// <summary>
	/// Slot 0 entries come first, then the sync step appends one entry per created copy of a scene
	/// renderer.
	/// </summary>
	protected async Task ReloadObjectsListAsync ()
	{
		await UpdateSlotMatchesAsync ();

		var slot0 = ConvertInputSlotH (0);
		var entries = slot0.Select (s => new FileListElement (s)).ToList ();

		await SyncAdditionalEntriesAsync (App.Current.D3DMain.VList.ToArray ());

		foreach ( var o in CreatedObjects )
		{
			entries.Add (new (StateMachine.Instance.GetHandleExOfNoBlock (o.Value)));
		}

		await Objects.UIAddRangeAsync (entries);
		foreach ( var o in Objects )
		{
			var h = o.ObjectHandle;
			// Only new handles get a baseline, so reloading does not hide edits made since the
			// first load.
			if (TimeStamps.ContainsKey (h))
			{
				continue;
			}
			var hEx = StateMachine.Instance.GetHandleExOf (h);
			TimeStamps.Add (h, hEx.Time);
		}
	}

	private async Task SyncAdditionalEntriesAsync (RendererBase[] syncTo)
	{
		// Stale pairs are gathered first because CreatedObjects cannot be changed while it is
		// being enumerated.
		var toDelete = new List<KeyValuePair<RendererBase, eDentalObject>> ();
		foreach ( var pair in CreatedObjects )
		{
			if (syncTo.Any (s => pair.Key == s))
			{
				continue;
			}
			toDelete.Add (pair);
		}

		var failed = new List<string> ();
		foreach ( var pair in toDelete )
		{
			var r = pair.Key;
			CreatedObjects.Remove (r);
			var h = pair.Value;
			if (!await SaveMeshAsync (h, r))
			{
				failed.Add (r.DataPath);
			}
			PatchSlotRemove (0, h);
			await VisLib.Core.Tools.Destroy (new[] { h }).WaitUntilFinished ();
		}

		await DisplayFailureWarningAsync (failed);

		// Renderers that already have a copy are removed, so each scene renderer gets at most one
		// created object.
		var toCreate = syncTo.ToList ();
		foreach ( var pair in CreatedObjects )
		{
			toCreate.RemoveAll (r => r == pair.Key);
		}

		foreach ( var entry in toCreate )
		{
			// The checks below skip meshes, view volumes, rulers, azimuth lines, multi-part,
			// read-only, decoration, line-mode and already-listed renderers.
			if (entry.CurrentDentalObject.HasFlag (eDentalObject.Mesh))
			{
				continue;
			}
			if (entry.CurrentDentalObject.HasFlag (eDentalObject.ViewVolume))
			{
				continue;
			}
			if (entry.CurrentDentalObject.HasFlag (eDentalObject.Ruler))
			{
				continue;
			}
			if (entry.CurrentDentalObject.HasFlag (eDentalObject.AzimuthElevationLines))
			{
				continue;
			}
			if (entry is MultiPartRenderer)
			{
				continue;
			}

			var dataPath = entry.DataPath;
			if (entry.Readonly)
			{
				continue;
			}
			if (entry.IsDecorationOrContext)
			{
				continue;
			}
			if (entry.LineMode)
			{
				continue;
			}
			if (Objects.Any (i => i.ObjectHandle == entry.CurrentDentalObject))
			{
				continue;
			}

			var numVs = entry.NumVertices;
			// Without index data the vertices are taken in order, e.g. 6 vertices give indices
			// 0..5, which make two triangles.
			var es = entry.ExtIndices?.ToArray () ?? Enumerable.Range (0, numVs).ToArray ();
			// A count that is not a multiple of three cannot form whole triangles, e.g. 7
			// sequential indices, so the renderer is skipped.
			if (es.Length % 3 != 0)
			{
				continue;
			}
			if (entry.ExtVertices == null)
			{
				continue;
			}

			var vs = entry.ExtVertices.CombineUniformIntoArray (v => v.Position.ToArray ());

			var createdObj = await VisLib.Core.Tools.CreateObjectAsync (eDentalObject.Mesh);
			if (createdObj.IsNull ())
			{
				continue;
			}

			var success = false;
			try
			{
				success = await VisLib.Core.Tools.SetMesh (createdObj, vs, es).WaitUntilFinishedAndReportStatusEx ();
				if (success)
				{
					StateMachine.Instance.SetSourceOfHandleNoBlock (createdObj, dataPath);
				}
			}
			finally
			{
				// A failed upload destroys the new object; on success it joins slot 0 and the
				// scene, and the source renderer is hidden so only the copy shows.
				if (!success)
				{
					await VisLib.Core.Tools.Destroy (new[] { createdObj }).WaitUntilFinished ();
				}
				else
				{
					PatchSlotAdd (0, createdObj);
					CreatedObjects.Add (entry, createdObj);
					await App.Current.D3DMain.FetchObjectAsync (createdObj);
					await entry.RefreshToStyle (Style.Invisible, true);
				}
			}
		}
	}

	private static async Task DisplayFailureWarningAsync (List<string> failed)
	{
		if (!failed.Any ())
			return;

		await MainViewModel.InformationDialog (Dental.Utils.Resources.GetString ("PrintStudio_Dialog_SavingFailureTitle"),
			Dental.Utils.Resources.GetString ("PrintStudio_Dialog_SavingFailure", string.Join (", ", failed)));
	}

	/// <summary>
	/// Returns true when the handle is unchanged since its baseline or when the user keeps the
	/// renderer's mesh. Returns false for a missing renderer or mesh data, or the file write's
	/// result otherwise. Handles without a baseline always go on to be saved.
	/// </summary>
	private async Task <bool> SaveMeshAsync (eDentalObject h, RendererBase r)
	{
		if (null == r)
		{
			return false;
		}

		var handleSource = string.Empty;
		if (TimeStamps.ContainsKey (h))
		{
			var hEx = StateMachine.Instance.GetHandleExOf (h);
			var timeBefore = TimeStamps[h];
			handleSource = hEx.FileSource;
			if (timeBefore == hEx.Time)
			{
				return true;
			}
		}

		var md = await VisLib.Core.Tools.GetMesh (h).WaitUntilFinishedAndGetResultEx ();
		if (null == md)
		{
			return false;
		}

		var (vertices, indices) = md.ConvertFromCore ();
		if (vertices == null)
		{
			return false;
		}
		if (indices == null)
		{
			return false;
		}

		var source = r.DataPath;
		// A relative renderer path falls back to the handle's file source when that is an absolute
		// path.
		if (!source.IsPathRooted () && !string.IsNullOrEmpty (handleSource) && handleSource.IsPathRooted ())
		{
			source = handleSource;
		}
		if (source.IsPathRooted ())
		{
			var dlgResult = await MessageBox.ShowYesNoAsync (Dental.Utils.Resources.GetString ("MeshEditing_SaveChangesTitle"),
				Dental.Utils.Resources.GetString ("MeshEditing_SaveChanges", source), ContentDialogButton.Secondary);
			// On No or a dismissed dialog the renderer's mesh is uploaded back into the core and
			// saving ends here; on Yes the code goes on to refresh the renderer from the core mesh
			// and rewrite its geometry file.
			if (dlgResult != EDialogResult.Yes)
			{
				await VisLib.Core.Tools.UploadMeshToCoreAsync (r, true);
				return true;
			}
		}

		// The renderer is refilled from the core mesh so its display and geometry match what gets
		// written.
		r.ExtVertices = vertices.ToArray ();
		r.ExtIndices = indices.ToArray ();
		r.FillBuffers ();
		var gm = App.Current.D3DMain.GeometryManager;
		var g = await gm.GetGeometryAsync (source);
		g?.SetFromRenderer (r, false);
		var result = true;
		// Only absolute paths are written to disk; for others, only the in-memory geometry and the
		// renderer are updated.
		if (source.IsPathRooted ())
		{
			result = await gm.Write (source, g);
		}
		await OnSavingRenderer.InvokeAsync (r);
		await OnSavingObject.InvokeAsync (h);
		return result;
	}

	protected override void CollectOptionalParameters (Dictionary <string, object> parameters)
	{
		base.CollectOptionalParameters (parameters);
		// Stored under TagEditingIndex so RestoreToolStateAsync can read it back.
		parameters.Add (TagEditingIndex, EditingIndex.Value);
	}

	public const string TagEditingIndex = "editingindex";

	protected override async Task RestoreToolStateAsync (RestoreToolStateMessage e)
	{
		// A missing or unparsable value gives -1, i.e. no selection, set without running the
		// callback.
		e.ParseSafely (TagEditingIndex, out int editingIndex, -1, Conversions.AsInt);
		await EditingIndex.SetAsync (editingIndex, false);
	}

	public override async Task OnStaticActivationAsync ()
	{
		// Entries whose handle no longer exists in the state machine are dropped before matching,
		// so the index refers to the pruned list.
		await Objects.UIRemoveAllAsync ((element, _, _) => !element.ObjectHandle.ExistsInSm ());
		var index = -1;
		var os = Objects.ToArray ();
		// The last entry matching ActivationData wins; no match leaves -1.
		for ( var i = 0; i < os.Length; ++i )
		{
			var o = os[i].ObjectHandle;
			if (o == ActivationData)
			{
				index = i;
			}
		}
		await EditingIndex.SetAsync (index, true);
	}

	public override Task BeforeActivationAsync ()
	{
		_reactivationIndex = EditingIndex.Value;
		return base.BeforeActivationAsync ();
	}

	public override async Task OnReactivationAsync ()
	{
		await base.OnReactivationAsync ();
		await ReloadObjectsListAsync ();
		await EditingIndex.SetAsync (_reactivationIndex, true);
	}

	public override Style GetStyle (int slot, eDentalObject o)
	{
		// In slot 0, only the selected object is drawn, unless the selected handle is Null, in
		// which case every object gets the default style.
		if (slot == 0)
		{
			var e = EditingElement;
			if (null == e)
			{
				return Style.Invisible;
			}
			var k = e.ObjectHandle;
			return o == k ? new Style () : k == eDentalObject.Null ? new () : Style.Invisible;
		}
		else
		{
			return base.GetStyle (slot, o);
		}
	}

	public override bool DelaySnapshotSaving => true;
}
