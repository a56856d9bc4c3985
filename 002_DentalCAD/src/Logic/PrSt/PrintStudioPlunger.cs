/*
 * Models one plunger on a print platform: its serialized geometry (shift, radius, height), its
 * core-object handles and renderers, and the items assigned to it. A collection watcher folds
 * per-item values into plunger-level properties: summed masses and units, first-item material
 * strings, and OR-ed detection flags. Auto-computed properties then derive capacity, state and
 * text from those sums. UniteGeometryAsync sends the plunger mesh and the item handles to the
 * core, sums them into one mesh and builds the UnitedMesh and UnitedMeshBackup renderers,
 * resetting the temporary handles to 0. Removal goes through DestroyImplAsync, which may refuse,
 * and teardown goes through DisposeAsync and DisposeManaged.
 */
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using System.Numerics;

using Core3D_WinRT;

using Dental.CAD;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.Utils.Controls;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// With opt-in serialization only the [JsonProperty] members are written; everything else is
/// rebuilt in the constructor or recomputed by the items watcher.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PrintStudioPlunger : SerializedPropertyChangedBase, IPrintStudioChecked, Dental.Utils.Core.IAsyncDisposable
{
	/// <summary>
	/// Owning platform; its Shift, Plungers list and multi-teeth properties feed several computed
	/// values here.
	/// </summary>
	public readonly PrintStudioPlatform Parent;

	public readonly UIPropertyS<bool> AssignedItems;
	public readonly UIPropertyS<bool> ShowUsage;
	public readonly UIPropertyS<float> MassUsage;
	public readonly UIPropertyS<float> MassCapacity;
	public readonly UIPropertyC<string> MassUsageHelp;
	public readonly UIPropertyC<string> MassUsageText;
	public readonly UIPropertyS<EState> MassUsageState;
	public readonly UIPropertyS<float> UnitsUsage;
	public readonly UIPropertyS<float> UnitsCapacity;
	public readonly UIPropertyC<string> UnitsUsageHelp;
	public readonly UIPropertyC<string> UnitsUsageText;
	public readonly UIPropertyS<EState> UnitsUsageState;
	/// <summary>
	/// Sum of every item's ExactMassWithConnector, with null counted as 0, kept separately from
	/// MassUsage.
	/// </summary>
	public readonly UIPropertyS<float> ExactMassUsage;

	/// <summary>
	/// Watches Items.Source and reruns each binder's aggregation when the watched item property
	/// changes; disposed in DisposeManaged.
	/// </summary>
	private readonly CollectionPropertyWatcher<PrintStudioItem> _itemsWatcher;

	/// <summary>
	/// Renderer of the plunger body, not serialized and possibly null; the Shift callback
	/// repositions it and DisposeAsync takes it atomically.
	/// </summary>
	public CorelessMeshRenderer PlungerMesh;

	public readonly Property<float> Units;
	public readonly UIPropertyC<string> MaterialUI;
	public readonly UIPropertyC<string> ManufacturerUI;
	public readonly UIPropertyC<string> Material;
	public readonly UIPropertyC<string> MaterialColor;
	public readonly Property<bool> CoreChanges;
	public readonly UIPropertyC<string> Group;
	public readonly UIPropertyS<bool> ShowMultiTeethItems;
	/// <summary>
	/// True when any item has a BalancingMass value; forced back to false before deserializing.
	/// </summary>
	public readonly Property<bool> HasBalancingItems = new();

	[JsonProperty]
	public readonly Property<Vector3> Shift;
	[JsonProperty]
	public readonly UIPropertyC<string> DisplayName;
	[JsonProperty]
	public readonly Property<float> Radius;
	[JsonProperty]
	public readonly Property<float> Height;
	[JsonProperty]
	public readonly AsyncProperty<eDentalObject> PlungerHandle;
	[JsonProperty]
	public readonly ManagedObservableCollection<PrintStudioItem> Items;
	[JsonProperty]
	public readonly AsyncProperty<eDentalObject> MeshHandle;
	[JsonProperty]
	public readonly AsyncProperty<CorelessMeshRenderer> UnitedMesh;
	[JsonProperty]
	public readonly AsyncProperty<CorelessMeshRenderer> UnitedMeshBackup;
	[JsonProperty]
	public readonly AsyncProperty<CorelessMeshRenderer> SummatedMeshBackup;
	[JsonProperty]
	public readonly UIPropertyN<float> MassMaximum;

	/// <summary>
	/// Not clamped: Radius 4 gives 2.5, while a radius below 1.5 (Radius itself only has a 0.1
	/// floor) gives a negative value.
	/// </summary>
	public float ConnectorPointsRadius => Radius.Value - 1.5f;

	/// <summary>
	/// Plane at local height Height with normal +Z, moved into world space by the renderer's
	/// VisibleWorld; without a renderer it falls back to a pure translation by WorldShift, which
	/// lacks the rotation from ComputeWorldTransformation.
	/// </summary>
	public Plane CoreCSPlane
	{
		get
		{
			var matrix = PlungerMesh?.VisibleWorld ?? Matrix4x4.CreateTranslation(WorldShift);
			return Plane.Transform(new Vector3(0, 0, Height.Value).ToPlane(Vector3.UnitZ), matrix);
		}
	}

	/// <summary>
	/// Top-centre point of the plunger; e.g. no renderer, WorldShift (5,0,0) and Height 10 give
	/// (5,0,10).
	/// </summary>
	public Vector3 CoreCSOrigin
	{
		get
		{
			var matrix = PlungerMesh?.VisibleWorld ?? Matrix4x4.CreateTranslation(WorldShift);
			return Vector3.Transform(new Vector3(0, 0, Height.Value), matrix);
		}
	}

	/// <summary>
	/// TransformNormal ignores translation, so with no renderer this is exactly +Z.
	/// </summary>
	public Vector3 CoreCSUp
	{
		get
		{
			var matrix = PlungerMesh?.VisibleWorld ?? Matrix4x4.CreateTranslation(WorldShift);
			return Vector3.TransformNormal(Vector3.UnitZ, matrix);
		}
	}

	/// <summary>
	/// Z is replaced rather than offset, so any Z in WorldShift is dropped; Height 10 puts the
	/// point at Z 9 directly above the plunger's XY.
	/// </summary>
	public Vector3 ConnectorPoint
	{
		get
		{
			var pt = WorldShift;
			pt.Z = Height.Value - 1;
			return pt;
		}
	}

	/// <summary>
	/// A null platform shift counts as zero, so the plunger then sits at its own Shift.
	/// </summary>
	public Vector3 WorldShift =>
		Shift.Value +
		(Parent.Shift.Value ?? Vector3.Zero);

	public UIPropertyS<bool> OverhangsDetected { get; }
	public UIPropertyS<bool> AirBubblesDetected { get; }
	public UIPropertyS<bool> CollisionsDetected { get; }
	public UIPropertyS<bool> PartialCollisionsDetected { get; }
	public UIPropertyS<bool> SeamLineCollisionsDetected { get; }
	public UIPropertyS<bool> NarrowConnectorDetected { get; }
	public UIPropertyS<bool> BadConnectorDetected { get; }
	public UIPropertyS<bool> PlungerCollisionsDetected { get; }
	public UIPropertyS<bool> NotReady { get; }
	public UIPropertyC<string> PlatformNr { get; }
	public UIPropertyC<string> PlungerNr { get; }
	public UIPropertyC<string> ItemNr { get; }
	public UIPropertyC<string> Address { get; }
	public UIPropertyS<bool> HasUncontrolledPrepLine { get; }

	/// <summary>
	/// Creates properties before the computed values and binder callbacks that read them, e.g.
	/// MassUsage and the Material strings before _itemsWatcher, and MassMaximum before
	/// MassCapacity.
	/// </summary>
	public PrintStudioPlunger(PrintStudioPlatform parent)
	{
		Parent = parent;

		CoreChanges = new Property<bool>();
		Group = new UIPropertyC<string>(UID(nameof(Group)));

		// The command passes no argument, so it always runs the interactive, non-automatic destroy
		// path.
		DestroyCmd = new AsyncRelayCommand(RCCA(nameof(DestroyCmd)), null, () => DestroyImplAsync());
		OverhangsDetected = new UIPropertyS<bool>(UID(nameof(OverhangsDetected)));
		AirBubblesDetected = new UIPropertyS<bool>(UID(nameof(AirBubblesDetected)));
		CollisionsDetected = new UIPropertyS<bool>(UID(nameof(CollisionsDetected)));
		PartialCollisionsDetected = new UIPropertyS<bool>(UID(nameof(PartialCollisionsDetected)));
		SeamLineCollisionsDetected = new UIPropertyS<bool>(UID(nameof(SeamLineCollisionsDetected)));
		NarrowConnectorDetected = new UIPropertyS<bool>(UID(nameof(NarrowConnectorDetected)));
		BadConnectorDetected = new UIPropertyS<bool>(UID(nameof(BadConnectorDetected)));
		NotReady = new UIPropertyS<bool>(UID(nameof(NotReady)));
		PlungerCollisionsDetected = new UIPropertyS<bool>(UID(nameof(PlungerCollisionsDetected)));
		HasUncontrolledPrepLine = new UIPropertyS<bool>(UID(nameof(HasUncontrolledPrepLine)));

		PlatformNr = new UIPropertyC<string>(UID(nameof(PlatformNr)), UIAutoCompute.Get(Parent.PlatformNr));
		// One-based position in the parent's Plungers list; a plunger not in the list yields "0".
		PlungerNr = new UIPropertyC<string>(UID(nameof(PlungerNr)), UIAutoCompute.Get(() => (1 + parent.Plungers.IndexOf(this)).ToString()));
		ItemNr = new UIPropertyC<string>(UID(nameof(ItemNr)), new UIPropertyCA<string>(null, string.Empty));
		// Joins the non-empty parts with backslashes; e.g. platform "2", plunger "3", item ""
		// gives "2\3". An empty part adds no separator.
		Address = new UIPropertyC<string>(
			UID(nameof(Address)),
			UIAutoCompute.Get(PlatformNr, PlungerNr, ItemNr, (platformNr, plungerNr, itemNr) =>
				platformNr +
				(string.IsNullOrEmpty(plungerNr)
					? string.Empty
					: @"\" + plungerNr) +
				(string.IsNullOrEmpty(itemNr)
					? string.Empty
					: @"\" + itemNr)))
		{
			Key = true,
		};

		MassMaximum = new UIPropertyN<float>(UID(nameof(MassMaximum)));

		AssignedItems = new UIPropertyS<bool>(UID(nameof(AssignedItems)));
		// Usage is shown only while items are assigned and the platform has no multi-teeth items.
		ShowUsage = new(
			UID(nameof(ShowUsage)),
			UIAutoCompute.Get(AssignedItems, parent.HasMultiTeethItems, (a, b) => a && !b));
		// The second callback keeps AssignedItems equal to whether Items is non-empty after each
		// change.
		Items = new ManagedObservableCollection<PrintStudioItem>(
			() => new PrintStudioItem(),
			() => AssignedItems.Set(Items.Any()));
		Units = new Property<float>();
		// On every Shift change an existing renderer gets the recomputed world matrix and the
		// parent's shift as pivot; with no renderer nothing happens.
		Shift = new Property<Vector3>(
			new PropertyCA<Vector3>(
				() =>
				{
					if ((PlungerMesh is { } pm))
					{
						var world = ComputeWorldTransformation();
						pm.World = world;
						pm.GlobalPivotPoint = parent.Shift.Value;
					}
				}));
		DisplayName = new(UID(nameof(DisplayName)));
		// Radius and Height both have a floor of 0.1; defaults are 4 and 10.
		Radius = new Property<float>(
			new(
				static (value, self) => Math.Max(.1f, value),
				4f));

		Height = new(
			new(
				static (value, self) => Math.Max(.1f, value),
				10f));

		// Core-object handles; the code uses 0 as "no object" when resetting them.
		PlungerHandle = new(new AsyncPropertyCA<eDentalObject>(Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(() => PlungerHandle)));
		MeshHandle = new(new AsyncPropertyCA<eDentalObject>(Dental.VisLib.Extensions.GetCoreObjectPropertyCallback(() => MeshHandle)));
		// Only UnitedMesh is set up with the ExternalMesh tool object and a style refresh; the two
		// backups get short serialization and nothing else.
		UnitedMesh = new(
			new AsyncPropertyCA<CorelessMeshRenderer>(
				Dental.VisLib.Extensions.GetRendererPropertyCallback<CorelessMeshRenderer>(
					() => UnitedMesh,
					true,
					n =>
					{
						n.CurrentToolObject = eToolObject.ExternalMesh;
						n.ShortSerialization = true;
						return n.RefreshToStyle(new());
					})));
		UnitedMeshBackup = new(
			new AsyncPropertyCA<CorelessMeshRenderer>(
				Dental.VisLib.Extensions.GetRendererPropertyCallback<CorelessMeshRenderer>(
					() => UnitedMeshBackup,
					false,
					n =>
					{
						n.ShortSerialization = true;
						return Task.CompletedTask;
					})));
		SummatedMeshBackup = new(
			new AsyncPropertyCA<CorelessMeshRenderer>(
				Dental.VisLib.Extensions.GetRendererPropertyCallback<CorelessMeshRenderer>(
					() => SummatedMeshBackup,
					false,
					n =>
					{
						n.ShortSerialization = true;
						return Task.CompletedTask;
					})));

		// Only these nine properties are passed to AttachProperties; the UI properties and Items
		// are not.
		AttachProperties(
			Units,
			Shift,
			Radius,
			Height,
			PlungerHandle,
			MeshHandle,
			UnitedMesh,
			UnitedMeshBackup,
			SummatedMeshBackup);

		MassUsage = new(UID(nameof(MassUsage)));
		ExactMassUsage = new(UID(nameof(ExactMassUsage)));
		UnitsUsage = new(UID(nameof(UnitsUsage)));

		// One callback object with an empty default, shared by the four string properties below.
		var dummy = new UIPropertyCA<string>(null, string.Empty);

		Material = new(UID(nameof(Material)), dummy);
		MaterialUI = new(UID(nameof(MaterialUI)), dummy);
		MaterialColor = new(UID(nameof(MaterialColor)), dummy);
		ManufacturerUI = new(UID(nameof(ManufacturerUI)), dummy);

		// Each binder collects one property from every item into a list and aggregates it.
		// Nullable masses sum with null as 0, so 1.2, null and 0.8 give 2.0. The flag binders OR
		// across items, so an empty plunger reports false. String binders take the first item's
		// value.
		_itemsWatcher = new(
			Items.Source,
			[new CollectionPropertyWatcher<PrintStudioItem>.Binder<float?>(
				p => p.MassWithConnector,
				list => MassUsage.Set(list.Sum(f => f ?? 0), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<float?>(
				p => p.ExactMassWithConnector,
				list => ExactMassUsage.Set(list.Sum(f => f ?? 0), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<float>(
				p => p.Units,
				list => UnitsUsage.Set(list.Sum(), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.Material,
				list =>
				{
					// A non-empty list uses the first item's value; only an empty plunger falls
					// back to the platform's multi-teeth material. A null first value becomes an
					// empty string.
					var material = (list.Any()
						? list.FirstOrDefault()
						: parent.MultiTeethItemsMaterial.Value) ?? string.Empty;
					Material.Set(material, fromCode: true);
					// Seeds the wax limit only for an empty plunger with a known material and no
					// limit yet, so a limit already set is never overwritten here.
					if (!list.Any() &&
						!string.IsNullOrEmpty(material) &&
						!MassMaximum.HasValue)
					{
						// UnassignAsync clears MassMaximum when the last item leaves, which lets
						// this branch seed it again on the next run.
						MassMaximum.Set(MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(material));
					}
				},
				false,
				[
					parent.MultiTeethItemsMaterial,
				]),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.MaterialUI,
				list =>
				{
					// Same first-item-or-platform fallback as Material, triggered also by the
					// platform's MaterialUI property.
					var material = (list.Any()
						? list.FirstOrDefault()
						: parent.MultiTeethItemsMaterialUI.Value) ?? string.Empty;
					MaterialUI.Set(material, fromCode: true);
				},
				false,
				[
					parent.MultiTeethItemsMaterialUI,
				]),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.ToothColor,
				list =>
				{
					// Uses the first item's ToothColor, or the platform's multi-teeth color when
					// there are no items.
					var color = (list.Any()
						? list.FirstOrDefault()
						: parent.MultiTeethItemsMaterialColor.Value) ?? string.Empty;
					MaterialColor.Set(color, fromCode: true);
				},
				false,
				[
					parent.MultiTeethItemsMaterialColor,
				]),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.ManufacturerUI,
				list =>
				{
					// Same fallback pattern for the manufacturer label.
					var manufacturer = (list.Any()
						? list.FirstOrDefault()
						: parent.MultiTeethItemsManufacturerUI.Value) ?? string.Empty;
					ManufacturerUI.Set(manufacturer, fromCode: true);
				},
				false,
				[
					parent.MultiTeethItemsManufacturerUI,
				]),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.Group,
				list => Group.Set(list.FirstOrDefault() ?? string.Empty, fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.OverhangsDetected,
				list => OverhangsDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.AirBubblesDetected,
				list => AirBubblesDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.CollisionsDetected,
				list => CollisionsDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.PartialCollisionsDetected,
				list => PartialCollisionsDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.SeamLineCollisionsDetected,
				list => SeamLineCollisionsDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.NarrowConnectorDetected,
				list => NarrowConnectorDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.BadConnectorDetected,
				list => BadConnectorDetected.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.NotReady,
				list => NotReady.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.HasUncontrolledPrepLine,
				list => HasUncontrolledPrepLine.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<string>(
				p => p.PlungerNr,
				list => { },
				true),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<bool>(
				p => p.CoreChanges,
				list => CoreChanges.Set(list.Any(b => b), fromCode: true)),
			new CollectionPropertyWatcher<PrintStudioItem>.Binder<float?>(
				p => p.BalancingMass,
				list => HasBalancingItems.Set(list.Any(b => b.HasValue), fromCode: true))]
			);

		// Capacity grows with usage: usage 12 against maximum 10 gives 12; a null maximum counts
		// as 0.
		MassCapacity = new(
			UID(nameof(MassCapacity)),
			UIAutoCompute.Get(MassUsage, MassMaximum, (massUsage, massMaximum) => Math.Max(massMaximum ?? 0f, massUsage)));
		// Error starts just under the limit: maximum 10 gives threshold 9.99, so usage 9.995 is an
		// Error. With no maximum, any positive usage is an Error.
		MassUsageState = new(
			UID(nameof(MassUsageState)),
			UIAutoCompute.Get(
				MassUsage,
				MassMaximum,
				(massUsage, massMaximum) => massUsage > (massMaximum ?? 0f) * 0.999f
					? EState.Error
					: EState.Success));
		MassUsageHelp = new(
			UID(nameof(MassUsageHelp)),
			UIAutoCompute.Get(
				MassUsage,
				MassMaximum,
				(massUsage, massMaximum) => "Message_PS_PlungerUsageHelp".GetString(
					massUsage, massMaximum ?? 0f)));
		MassUsageText = new(
			UID(nameof(MassUsageText)),
			UIAutoCompute.Get(
				MassUsage,
				MassMaximum,
				(massUsage, massMaximum) => "Message_PS_PlungerUsageText".GetString(
					massUsage, massMaximum ?? 0f)));
		// Larger of used and allowed units.
		UnitsCapacity = new(
			UID(nameof(UnitsCapacity)),
			UIAutoCompute.Get(UnitsUsage, Units, Math.Max));
		// Unlike mass there is no tolerance: units must strictly exceed the allowed count to be an
		// Error.
		UnitsUsageState = new(
			UID(nameof(UnitsUsageState)),
			UIAutoCompute.Get(
				UnitsUsage,
				Units,
				(unitsUsage, units) => unitsUsage > units
					? EState.Error
					: EState.Success));
		UnitsUsageHelp = new(
			UID(nameof(UnitsUsageHelp)),
			UIAutoCompute.Get(
				UnitsUsage,
				Units,
				(unitsUsage, units) => "Message_PS_PlungerUnitsUsageHelp".GetString(
					unitsUsage, units)));
		UnitsUsageText = new(
			UID(nameof(UnitsUsageText)),
			UIAutoCompute.Get(
				UnitsUsage,
				Units,
				(unitsUsage, units) => "Message_PS_PlungerUnitsUsageText".GetString(
					unitsUsage, units)));

		// Raises the static ClickAsync event with this plunger as the sender.
		ClickCmd = new AsyncRelayCommand(RCCA(nameof(ClickCmd)), null, () => ClickAsync.InvokeAsync(this));
		ShowMultiTeethItems = new(UID(nameof(ShowMultiTeethItems)), UIAutoCompute.Get(parent.HasMultiTeethItems));
	}

	/// <summary>
	/// Rotates about Z by the angle between X and (Shift × Z) normalized, then translates to
	/// WorldShift. Shift (0,1,0) gives cross (1,0,0) and angle 0; Shift (1,0,0) gives (0,-1,0) and
	/// angle π/2. Acos only returns 0 to π, so opposite sides of the X axis map to the same angle.
	/// The direction uses the plunger's own Shift, but the translation also includes the parent
	/// shift.
	/// </summary>
	public Matrix4x4 ComputeWorldTransformation()
	{
		var shift = Shift.Value;
		var dir = shift.PatchedCross(Vector3.UnitZ).PatchedNormalize();
		var ang = (float)Math.Acos(Vector3.Dot(dir, Vector3.UnitX));
		var matrix =
			Matrix4x4.CreateRotationZ(ang) *
			Matrix4x4.CreateTranslation(WorldShift);
		return matrix;
	}

	/// <summary>
	/// Unhooks PlatformNr from the parent's PlatformNr and stops the items watcher before base
	/// disposal.
	/// </summary>
	protected override void DisposeManaged()
	{
		Parent.PlatformNr.RemoveDependentProperty(PlatformNr);
		_itemsWatcher.Dispose();
		base.DisposeManaged();
	}

	#region IAsyncDisposable

	/// <summary>
	/// Removes every item, then disposes the plunger renderer and clears the three renderer
	/// properties.
	/// </summary>
	public async Task DisposeAsync()
	{
		await Items.UIRemoveAllAsync((_, _, _) => true, true);

		// Interlocked.Exchange takes the renderer exactly once, so a repeated call finds null and
		// skips disposal.
		if (Interlocked.Exchange(ref PlungerMesh, null) is { } localPm)
		{
			localPm.Undisposable = false;
			await localPm.DisposeAsync();
		}

		await UnitedMesh.SetAsync(null);
		await UnitedMeshBackup.SetAsync(null);
		await SummatedMeshBackup.SetAsync(null);
	}

	/// <summary>
	/// Returns the shared empty handler; nothing is subscribed here.
	/// </summary>
	public AsyncEventHandler<object> OnDisposingAsync => AsyncEventHandler<object>.Empty;

	#endregion

	/// <summary>
	/// Refreshes items first, then the plunger body. The body is hidden once a united mesh exists
	/// for this plunger or its platform. It is interactive only in plunger mode, meaning no plunger
	/// is selected (index -1) and the platform owner's interaction mode is on, and only while it is
	/// visible.
	/// </summary>
	public async Task RefreshToStyleAsync(bool visible)
	{
		// ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator
		foreach (var pi in Items)
		{
			await pi.RefreshToStyleAsync(visible);
		}

		var afterMeshUnion =
			UnitedMesh.Value is not null ||
			Parent.UnitedMesh.Value is not null;

		var plungerMode =
			Parent.SelectedPlungerIndex.Value == -1 &&
			Parent.Parent.InteractionMode.Value;

		if (PlungerMesh is { } plunger)
		{
			var visibility = visible && !afterMeshUnion;
			await plunger.RefreshToStyle(PrintStudioCore.GetBaseStyle(visibility));
			await plunger.IsInteractive.SetAsync(plungerMode && visibility);
			await plunger.RefreshToStyle(PrintStudioCore.GetBaseStyle(visibility));
		}
	}

	/// <summary>
	/// Rebuilds the united mesh from scratch. Without items, the plunger mesh alone becomes
	/// MeshHandle. Otherwise each item is prepared, a new scene object receives the sum of the
	/// plunger, the item cylinders and the transformed item meshes, and the temporary handles are
	/// reset. Renderers are built only on success. If the scene object cannot be created, the
	/// method returns before the try block, so no handles are reset and no renderer is built.
	/// </summary>
	public async Task UniteGeometryAsync()
	{
		// clear previous
		await UnitedMesh.SetAsync(null);
		await UnitedMeshBackup.SetAsync(null);
		await SummatedMeshBackup.SetAsync(null);

		var dbg = RunningLog.Instance;
		// Snapshot, so changes to Items during the awaits below do not affect this run.
		var items = Items.ToArray();
		var fail = false;
		var geoVs = new List<Vertex>();
		var geoIs = new List<int>();

		// In this branch the plunger object itself is kept as MeshHandle, while PlungerHandle is
		// cleared in the finally block.
		if (items.Length == 0)
		{
			try
			{
				var plunger = await SendPlungerMeshToCoreAsync();
				if (plunger.IsNull())
				{
					fail = true;
					return;
				}

				await MeshHandle.SetAsync(plunger);

				var msh1 = await VisLib.Core.Tools.GetMesh(plunger).WaitUntilFinishedAndGetResultEx();
				if (null == msh1)
				{
					dbg.WriteLine("{0} *** Acquisition of the united mesh failed", nameof(UniteGeometryAsync));
					fail = true;
					return;
				}

				PrintStudioCore.UnpackMeshData(msh1, geoVs, geoIs);
			}
			finally
			{
				// On failure MeshHandle returns to 0, so no partial object is left behind as the
				// mesh.
				if (fail)
				{
					await MeshHandle.SetAsync(0);
				}

				await PlungerHandle.SetAsync(0);

				if (!fail)
				{
					// Both renderers come from the same vertex and index lists; SummatedMeshBackup
					// stays null after this method.
					await PrintStudioCore.CreateAndSetRendererAsync(UnitedMesh, geoVs, geoIs);
					await PrintStudioCore.CreateAndSetRendererAsync(UnitedMeshBackup, geoVs, geoIs);
				}
			}

			return;
		}

		// Each item's connector is updated before the item unites its own geometry, and its
		// StartingIndex is cleared.
		foreach (var pi in items)
		{
			await pi.UpdateConnectorAsync();
			await pi.UniteGeometryAsync();
			pi.StartingIndex.Set(null);
		}

		var scene = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.TypeTriangularMesh);
		if (scene.IsNull())
		{
			dbg.WriteLine("{0} *** Creation of a new mesh handle (plunger) failed", nameof(UniteGeometryAsync));
			return;
		}

		await MeshHandle.SetAsync(scene);

		try
		{
			var plunger = await SendPlungerMeshToCoreAsync();
			if (plunger.IsNull())
			{
				fail = true;
				return;
			}

			await PlungerHandle.SetAsync(plunger);

			// Summation order is the plunger, then all cylinders, then all transformed meshes;
			// null handles are skipped.
			var elements = new List<eDentalObject> { plunger };
			for (var i = 0; i < items.Length; i++)
			{
				var pi = items[i];
				var element = pi.CylinderHandle.Value;
				if (element.IsNull())
				{
					continue;
				}
				elements.Add(element);
			}
			for (var i = 0; i < items.Length; i++)
			{
				var pi = items[i];
				var element = pi.TransformedHandle.Value;
				if (element.IsNull())
				{
					continue;
				}

				elements.Add(element);
			}

			// The sum replaces the scene's contents with the sum, rather than appending to them (SetMeshImpl).
			var operation = VisLib.Core.Tools.MeshSum(elements, scene);
			// A failed sum sets fail, so the finally block drops MeshHandle and builds no
			// renderer.
			if (!await operation.WaitUntilFinishedAndReportStatusEx())
			{
				dbg.WriteLine("{0} *** Sum of meshes failed", nameof(UniteGeometryAsync));
				fail = true;
				return;
			}

			var msh = await VisLib.Core.Tools.GetMesh(scene).WaitUntilFinishedAndGetResultEx();
			if (null == msh)
			{
				dbg.WriteLine("{0} *** Acquisition of the united mesh failed", nameof(UniteGeometryAsync));
				fail = true;
				return;
			}
			PrintStudioCore.UnpackMeshData(msh, geoVs, geoIs);
		}
		finally
		{
			// Item cylinder and transformed handles and PlungerHandle are reset to 0 on success
			// and on failure, so afterwards only MeshHandle holds the result.
			if (fail)
			{
				await MeshHandle.SetAsync(0);
			}
			foreach (var pi in items)
			{
				await pi.CylinderHandle.SetAsync(0);
				await pi.TransformedHandle.SetAsync(0);
			}
			await PlungerHandle.SetAsync(0);
			if (!fail)
			{
				await PrintStudioCore.CreateAndSetRendererAsync(UnitedMesh, geoVs, geoIs);
				await PrintStudioCore.CreateAndSetRendererAsync(UnitedMeshBackup, geoVs, geoIs);
			}
		}
	}

	/// <summary>
	/// Copies the renderer's geometry into a new core mesh and applies its VisibleWorld there;
	/// returns 0 after logging on any failure, including when there is no renderer.
	/// </summary>
	private async Task<eDentalObject> SendPlungerMeshToCoreAsync()
	{
		if (PlungerMesh is not { } renderer)
		{
			RunningLog.Instance.WriteLine("{0} *** No plunger mesh is found", nameof(UniteGeometryAsync));
			return 0;
		}

		var plunger = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.TypeTriangularMesh);
		if (plunger.IsNull())
		{
			RunningLog.Instance.WriteLine("{0} *** Creation of a new plunger mesh handle failed", nameof(UniteGeometryAsync));
			return 0;
		}

		var rendererM = renderer.VisibleWorld;
		// Z values within 0.01 of zero are snapped to 0: 0.004 becomes 0, while -0.02 is kept.
		var ok = await VisLib.Core.Tools.SetMesh(
			plunger,
			renderer.ExtVertices.CombineUniformIntoArray(v => new[] {
				v.Position.X,
				v.Position.Y,
				Math.Abs(v.Position.Z) < .01 ? 0 : v.Position.Z,
				}),
			renderer.ExtIndices)
				.WaitUntilFinishedAndReportStatusEx();
		// The transform runs only if SetMesh succeeded.
		ok = ok && await VisLib.Core.Tools.Transform(rendererM, [plunger]).WaitUntilFinishedAndReportStatusEx();
		if (!ok)
		{
			RunningLog.Instance.WriteLine("{0} *** Transfer of geometry to the plunger mesh handle failed", nameof(UniteGeometryAsync));
			return 0;
		}

		return plunger;
	}

	/// <summary>
	/// After the base update, each item gets this plunger as its owner and then finishes its own
	/// post-deserialization update.
	/// </summary>
	protected override async Task AfterUpdateAsync()
	{
		await base.AfterUpdateAsync();

		foreach (var pi in Items)
		{
			pi.OwnerPlu.Set(this);
			await pi.UpdateAfterDeserializationAsync();
		}
	}

	/// <summary>
	/// Items are prepared before the base class. Both handles are then cleared to 0 and
	/// HasBalancingItems reset, so stale core objects are not carried into the loaded state.
	/// </summary>
	public override async Task BeforeDeserializingAsync(bool flag)
	{
		// ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator
		foreach (var pi in Items)
		{
			await pi.BeforeDeserializingAsync(flag);
		}

		await base.BeforeDeserializingAsync(flag);

		await MeshHandle.SetAsync(0, false, false);
		await PlungerHandle.SetAsync(0, false, false);
		HasBalancingItems.Set(false);
	}

	/// <summary>
	/// Checks every item without stopping early; a null result from the hole check counts as a
	/// problem. An empty plunger returns false.
	/// </summary>
	public async Task<bool> CheckMeshesAsync()
	{
		var problem = false;
		foreach (var pi in Items)
		{
			problem |= (await VisLib.Core.Tools.HasHolesAsync(pi.MeshHandle.Value)) ?? true;
		}
		return problem;
	}

	/// <summary>
	/// Applies the same shift to both core handles, the three renderers and then every item.
	/// </summary>
	public async Task CompensateAsync(Vector3 shift)
	{
		await PrintStudioPlatform.CompensateObjectAsync(shift, PlungerHandle.Value);
		await PrintStudioPlatform.CompensateObjectAsync(shift, MeshHandle.Value);
		PrintStudioPlatform.CompensateRenderer(shift, UnitedMesh.Value);
		PrintStudioPlatform.CompensateRenderer(shift, UnitedMeshBackup.Value);
		PrintStudioPlatform.CompensateRenderer(shift, SummatedMeshBackup.Value);

		// ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator
		foreach (var pi in Items)
		{
			await pi.CompensateAsync(shift);
		}
	}

	public async Task<bool> UnassignAsync(PrintStudioItem pi)
	{
		// Removes by reference; the result is true only if something was removed.
		var ret = (await Items.UIRemoveAllAsync((check, _, _) => check == pi, false)).Any();
		// The global filtered-items watcher is triggered even when nothing was removed.
		PrintStudioCore.Instance.WatcherFilteredItems.TriggerUpdate();
		if (ret
			&& !Items.Any())
		{
			MassMaximum.Set(null);
		}
		return ret;
	}

	/// <summary>
	/// Case-insensitive path match; returns the first matching item or null.
	/// </summary>
	public PrintStudioItem FindItemWithFile(LTSFile f)
	{
		return Items.FirstOrDefault(pi => string.Equals(pi.FullSourcePath, f.Path, StringComparison.OrdinalIgnoreCase));
	}

	public bool MatchRenderer(RendererBase r)
	{
		return r == PlungerMesh;
	}

	/// <summary>
	/// True when the renderer belongs to any assigned item, as opposed to MatchRenderer, which
	/// checks only the plunger body.
	/// </summary>
	public bool MatchContent(RendererBase r)
	{
		return Items.Any(pi => pi.MatchRenderer(r));
	}

	/// <summary>
	/// Lazily yields the non-null plunger and mesh handles, then each item's objects in item order.
	/// </summary>
	public IEnumerable<eDentalObject> EnumDentalObjects()
	{
		if (PlungerHandle.Value is ({ } h) && !h.IsNull())
		{
			yield return h;
		}

		if (MeshHandle.Value is ({ } h2) && !h2.IsNull())
		{
			yield return h2;
		}

		foreach (var pi in Items)
		{
			foreach (var o in pi.EnumDentalObjects())
			{
				yield return o;
			}
		}
	}

	/// <summary>
	/// Reruns the watcher's aggregations, recomputing masses, units, materials and flags.
	/// </summary>
	public Task RefreshWeightsAsync()
	{
		return _itemsWatcher.DirectExecuteAsync();
	}

	#region Commands

	public IRelayCommand DestroyCmd { get; }

	/// <summary>
	/// An interactive call (automatic false) refuses to delete the last plunger on the platform: it
	/// only unassigns that plunger's items and shows a message. Otherwise it asks for confirmation.
	/// The automatic path skips these checks and the final sync.
	/// </summary>
	public async Task DestroyImplAsync(bool automatic = false)
	{
		var core = PrintStudioCore.Instance;
		var pla = Parent;

		// check usage
		var plus = pla.Plungers.Count;
		if (!automatic)
		{
			if (plus == 1)
			{
				var pis = Items.ToArray();
				foreach (var pi in pis)
				{
					await core.UnassignItemAsync(pi, true);
				}

				await core.AfterSetupManipulationAsync();
				await core.OnItemsChangedAsync(false);

				core.ShowMessage("PrintStudio_Message_LastPlungerOnPlatform".GetString());
				return;
			}

			if (!await MainViewModel.ConfirmationDialog(
					"PrintStudio_Dialog_DeletePlunger_Title".GetString(),
					"PrintStudio_Dialog_DeletePlunger_Text".GetString()))
			{
				return;
			}
		}

		var items = Items.ToArray();
		foreach (var pi in items)
		{
			await core.UnassignItemAsync(pi, true);
		}

		// Outside expert mode, on a multi-teeth platform, blocks removal if the remaining plungers
		// could not hold the usage. Maximum 10 with ExtraIngots 1 gives 19.99; with 3 plungers the
		// new limit is 13.33, so usage 14 refuses. The items are already unassigned at this point.
		if (!automatic &&
			!SettingsStoreCAD.ExpertModeProperty.Value &&
			pla.HasMultiTeethItems.Value)
		{
			var usage = pla.MassUsage.Value;
			var maximum = pla.MassMaximum.Value * (0.999f + pla.ExtraIngots.Value);
			var newMaximum = maximum * (plus - 1) / plus;
			if (usage >= newMaximum)
			{
				core.ShowMessage("PrintStudio_Message_PlungerOnMultiTeethPlatform".GetString());
				return;
			}
		}

		// Compares by reference, so only this instance is removed from the platform.
		await pla.Plungers.UIRemoveAllAsync((plu, _, _) => this == plu);

		await pla.UpdateConnectorsAsync();

		if (!automatic)
		{
			await core.SyncConfigurationAsync();
			await core.AfterSetupManipulationAsync();
			await core.OnPlungersChangedAsync(true);
		}

		// Only the synchronous Dispose runs here; DisposeAsync is not called by this method.
		Dispose();
	}

	public IRelayCommand ClickCmd { get; }

	/// <summary>
	/// Static and shared by all plungers; the sender argument tells which plunger was clicked.
	/// </summary>
	[JsonIgnore]
	public static readonly AsyncEventHandler<IPrintStudioChecked> ClickAsync = new();

	#endregion
}
