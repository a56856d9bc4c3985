/*
 * Base view model for a material-settings expand panel. Initialization loads the shared work-type
 * library once, records its runtime version and has a subclass fill AvailableMaterials. Each
 * material is wrapped in a contexted item, filtered with favorites ordered first, and bound
 * two-way to SelectedMaterialIndex and SelectedMaterial. A change of index collects the material's
 * visible dental fields into WTDParameters, which GroupedParameters groups for display. Favorites
 * are read when the panel gains focus and written when it loses it.
 */
using System.Collections.ObjectModel;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core;
using Dental.Utils.Logic;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM;
using Dental.Utils.WorkTypes.Json;
using static Dental.Utils.Extensions;

namespace Dental.CAD.ViewModels.Expands;

public abstract class MaterialSettingsExpand : SizeableVMBase, IExpandVM
{
	/// <summary>
	/// Passed to every ContextedMaterial built in the constructor, and read or written by
	/// AfterFAChangedAsync as focus changes.
	/// </summary>
	protected readonly Favorites<Guid> Favorites = new();

	#region EXPAND

	public readonly bool UserCanChangeParameters = false;

	public async Task InitializeAsync()
	{
		var lib = CadWTDLPL.Instance;
		await lib.LoadOnceAsync();

		// Kept so OnReactivatingAfterSettingsAsync can tell whether the library changed since
		// entries were last filled.
		_libRuntimeVersion = lib.GetRuntimeVersion();
		await FillEntriesAsync(lib);
	}

	/// <summary>
	/// Subclasses populate AvailableMaterials (and Colors where used) from the loaded library.
	/// </summary>
	protected abstract Task FillEntriesAsync(CadWTDLPL lib);

	public Task OnHidingAsync() => Task.CompletedTask;

	public Task OnShowingAsync() => Task.CompletedTask;

	public Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;

	public EAppMode? License => default;

	public void CollectOptionalParameters(Dictionary<string, object> parameters) { }

	public Task<bool> ExecuteAsync() => Task.FromResult(true);

	public Task UndoExecuteAsync() => Task.CompletedTask;

	public void SaveSettings() { }

	public string ExpandIcon => null;
	public abstract string ExpandType { get; }

	public async Task OnReactivatingAfterSettingsAsync()
	{
		var lib = CadWTDLPL.Instance;
		await lib.LoadOnceAsync();
		// Entries are rebuilt only when the library's runtime version differs from the one
		// recorded at the last fill.
		if (_libRuntimeVersion == lib.GetRuntimeVersion())
			return;

		_libRuntimeVersion = lib.GetRuntimeVersion();
		await FillEntriesAsync(lib);
	}
	#endregion // EXPAND

	#region MATERIALS

	public readonly ObservableCollection<Material> AvailableMaterials = new();
	public readonly CollectionWatcher<Material> AvailableMaterialsCW;
	private readonly Contexter<Material, IExpandVM, ContextedMaterial> _contextedMaterials;
	public readonly FilteredObservableCollection<ContextedMaterial> FilteredContextedMaterials;

	public readonly Property<ContextedMaterial> SelectedMaterial = new(null);
	private int _libRuntimeVersion;
	public readonly AsyncUIPropertyS<int> SelectedMaterialIndex;
	private readonly IndexCollectionHelperC<ContextedMaterial> _materialSelection;

	public readonly UIPropertyC<string> SelectedColor;
	public readonly ObservableCollection<string> Colors = new();

	public async Task SelectMaterialAsync(string shortName)
	{
		shortName ??= string.Empty;

		// Pending wrapping of materials must finish first, or the snapshot could lack recently
		// added materials.
		await _contextedMaterials.WaitOperationsCompletionAsync();

		var list = await FilteredContextedMaterials.GetSnapshotAsync();

		string color = default;
		int idx = -1;

		for (int i = 0; i != list.Count; i++)
		{
			var m = list[i];

			string c = null;
			// A name may carry a color prefix. For "Color_A2_Zirc" and a material "Zirc": s =
			// "A2_Zirc", subIndex = 2, c = "A2", and shortName becomes "Zirc". The stripped name
			// is reused for the remaining items, and the last match wins.
			var index = shortName.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
			if (-1 != index)
			{
				var s = shortName[(index + 6)..];
				var subIndex = s.IndexOf("_" + m.Data.ShortName, StringComparison.OrdinalIgnoreCase);
				if (-1 != subIndex)
				{
					c = s[..subIndex];
					shortName = s[(subIndex + 1)..];
				}
			}

			if (string.Equals(shortName, m.Data.ShortName, StringComparison.OrdinalIgnoreCase))
			{
				idx = i;
				color = c;
			}
		}

		// idx stays -1 when no material matched. The hook runs in either case.
		await SelectedMaterialIndex.SetAsync(idx);
		await AfterChangingSelectedMaterialAsync();
		if (-1 == idx)
		{
			color = default;
		}

		if (SetColor)
		{
			// "---" is written when no color was parsed or no material matched.
			SelectedColor.Set(color ?? "---");
		}
	}

	protected virtual Task AfterChangingSelectedMaterialAsync() => Task.CompletedTask;

	/// <summary>
	/// Runs from SelectedMaterialIndex's change callback. With no selection or no work type it
	/// returns before touching WTDParameters.
	/// </summary>
	protected async Task OnChangeSelectedMaterialAsync()
	{
		var mat = _materialSelection.GetValue()?.Data;
		if (null == mat)
			return;

		var wt = mat.WorkType;
		if (null == wt)
			return;

		// Numeric, boolean, text and numeric-enumerative fields are gathered; fields hidden from
		// the user are skipped.
		var l = new List<DentalFieldBase>();

		l.AddRange(wt.GetNumericFieldsAssociated(material: mat)
			.Where(x => !x.IsHiddenFromUser.Value)
			.Select(x => new DentalNumericField(x)));
		l.AddRange(wt.GetBooleanFieldsAssociated(material: mat)
			.Where(x => !x.IsHiddenFromUser.Value)
			.Select(x => new DentalBooleanField(x)));
		l.AddRange(wt.GetTextFieldsAssociated(material: mat)
			.Where(x => !x.IsHiddenFromUser.Value)
			.Select(x => new DentalTextField(x, mat?.Id)));
		l.AddRange(wt.GetNumericEnumerativeFieldsAssociated(material: mat)
			.Where(x => !x.IsHiddenFromUser.Value)
			.Select(x => new DentalNumericEnumerativeField(x)));

		var secondaryMat = GetSecondaryMaterial(CadWTDLPL.Instance);
		if (null != secondaryMat)
		{
			var secondaryWT = secondaryMat.WorkType;

			// A primary field is dropped when the secondary work type has any field with its short
			// name, hidden or not. The secondary's visible fields are then appended, so the
			// secondary material wins on shared names.
			l.RemoveAll(x => secondaryWT.GetNumericFieldsAssociated(material: secondaryMat, shortName: x.ShortName).Any());
			l.RemoveAll(x => secondaryWT.GetBooleanFieldsAssociated(material: secondaryMat, shortName: x.ShortName).Any());
			l.RemoveAll(x => secondaryWT.GetTextFieldsAssociated(material: secondaryMat, shortName: x.ShortName).Any());
			l.RemoveAll(x => secondaryWT.GetNumericEnumerativeFieldsAssociated(material: secondaryMat, shortName: x.ShortName).Any());

			l.AddRange(secondaryWT.GetNumericFieldsAssociated(material: secondaryMat)
				.Where(x => !x.IsHiddenFromUser.Value)
				.Select(x => new DentalNumericField(x)));
			l.AddRange(secondaryWT.GetBooleanFieldsAssociated(material: secondaryMat)
				.Where(x => !x.IsHiddenFromUser.Value)
				.Select(x => new DentalBooleanField(x)));
			l.AddRange(secondaryWT.GetTextFieldsAssociated(material: secondaryMat)
				.Where(x => !x.IsHiddenFromUser.Value)
				.Select(x => new DentalTextField(x, secondaryMat?.Id)));
			l.AddRange(secondaryWT.GetNumericEnumerativeFieldsAssociated(material: secondaryMat)
				.Where(x => !x.IsHiddenFromUser.Value)
				.Select(x => new DentalNumericEnumerativeField(x)));
		}

		// Subclass hook for setting field values before they reach the UI.
		AttachValues(l);

		await WTDParameters.UIAddRangeAsync(l);

		await AfterChangingSelectedMaterialAsync();
	}

	protected virtual void AttachValues(List<DentalFieldBase> l) { }

	#endregion // MATERIALS

	#region DENTALS

	public readonly ObservableCollection<DentalFieldBase> WTDParameters = new();
	public readonly GroupedObservableCollection<DentalFieldBase, string> GroupedParameters;

	/// <summary>
	/// true means the panel gained focus, so favorites are reloaded; losing focus persists them.
	/// </summary>
	private async Task AfterFAChangedAsync(bool enforce, AsyncUIPropertyBase<bool> self)
	{
		if (self.Value)
		{
			await Favorites.ReadAsync();
		}
		else
		{
			await Favorites.WriteAsync();
		}
	}

	#endregion // DENTAL

	#region LIFECYCLE

	public ISyncPropertyByType<bool> Active { get; }
	public AsyncUIPropertyS<bool> Focused { get; }

	protected MaterialSettingsExpand(PropertyCA<bool> activeCA)
	{
		Active = new Property<bool>(activeCA);
		Focused = new AsyncUIPropertyS<bool>(
			UID("Focused"), new AsyncUIPropertyCA<bool>(AfterFAChangedAsync));

		AvailableMaterialsCW = new(AvailableMaterials);
		_contextedMaterials = new(AvailableMaterials, this,
			(material, vm) => new(material, vm, SelectedMaterial, Favorites));

		// Every material passes the filter. The list is reordered whenever an item's IsFavorite
		// changes: favorites first, and OrderBy is stable, so the existing order holds within each
		// group.
		FilteredContextedMaterials = new(
			args: new(m => true, itemProperties: [m => m.IsFavorite], orderAfter: (l)
				=> {
					var list = l.OrderBy(m => m.IsFavorite.Value ? 1 : 2).ToList();
					l.Clear();
					l.AddRange(list);
				}, selection: SelectedMaterial),
			vm: this,
			source: _contextedMaterials);

		SelectedMaterialIndex = new(
			UID("SelectedMaterialIndex"),
			FilteredContextedMaterials.Result.UI.GetCA(
				(enforce, self) => OnChangeSelectedMaterialAsync(), true));
		// Keeps SelectedMaterialIndex and SelectedMaterial in step with the filtered list.
		_materialSelection = FilteredContextedMaterials.Result.UI.BindIndexAndCollectionC(SelectedMaterialIndex, SelectedMaterial);

		GroupedParameters = new(this, WTDParameters,
			o => string.IsNullOrEmpty(o.GroupShortName) ? " " :
			CadWTDLPL.Instance.Item.GetGroupAttributeTranslation(o.GroupShortName),
			new Func<DentalFieldBase, IProperty>[] { p => p.Ex__GroupShortName });

		// No validator; the property's values are indexed on the Colors collection.
		SelectedColor = new(UID("SelectedColor"),
			new UIPropertyCA<string>(validator: null,
				indexedOn: new IndexedOn<string>(() => Colors)));
	}
	#endregion // LIFECYCLE

	/// <summary>
	/// By default there is no secondary material, so only the primary's fields are shown.
	/// </summary>
	protected virtual Material GetSecondaryMaterial(CadWTDLPL lib) => null;

	/// <summary>
	/// Subclasses return false to keep SelectMaterialAsync from overwriting SelectedColor.
	/// </summary>
	protected virtual bool SetColor => true;
}
