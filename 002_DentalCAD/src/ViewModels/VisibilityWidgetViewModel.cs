/*
 * Builds the show/hide tree for the 3D view. Reload reads the state machine's terms, the main view
 * model's tool objects and the renderer list of the main D3DApp. It sorts each into upper-jaw,
 * lower-jaw, other or tool lists and nests them under fixed group items in Objects. Reload is
 * never called directly: constructor subscriptions, renderer-list updates and custom-item changes
 * all go through _lazyUpdate. Clipping planes live in Planes, with SelectedPlane flagging the
 * chosen one, and BindToTarget links HideObjectsOnOrientation two-way with a D3DApp.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.VisibilityList;
using UtilsCore = Dental.Utils.Core;
using VisLibRendererBase = Dental.VisLibPP.Renderers.RendererBase;
using VisLibRendererFactory = Dental.VisLib.Renderer.RendererFactory;
using VisLibStateMachine = Dental.VisLib.Core.StateMachine;
using VisLibStyler = Dental.VisLibPP.Renderers.Styler;
using Microsoft.UI.Xaml.Data;
using Windows.Foundation;
using Windows.Graphics;
using EventArgs = System.EventArgs;
using D3DApp = Dental.VisLibPP.Application3D.D3DApp;
namespace Dental.CAD.ViewModels
{
	public class VisibilityWidgetViewModel : TabViewModelBase
	{
		public readonly ObservableCollection<VisibilityItem> Objects = new();
		public readonly ObservableCollection<ClippingPlane> Planes = new();

		/// <summary>
		/// Fixed group headers, created once in the constructor and filled by Reload. UJO and LJO
		/// hold jaw objects without an input slot and are nested inside the upper and lower jaw
		/// groups.
		/// </summary>
		private readonly VisibilityItem _groupUJ, _groupUJO, _groupLJ, _groupLJO, _groupT, _groupO;
		/// <summary>
		/// Extra tool entries keyed by their opacity property; Reload appends one item per entry to
		/// the tools group.
		/// </summary>
		private readonly ObservableCollection<CustomVI> _customVIs = new();
		private readonly LazyUICodeEvent _lazyUpdate;

		public readonly UIPropertyC<ClippingPlane> SelectedPlane;
		public readonly UIPropertyS<bool> GlobalView;
		public readonly UIPropertyS<bool> NotGlobalView;
		public readonly UIPropertyS<bool> HideObjectsOnOrientation;

		private PropertyTwoWaySetter<bool> _copier;

		public readonly SafeEventHandler OnChange;

		public VisibilityWidgetViewModel(MainViewModel root) : base(root, new UIPropertyCA<string>(defaultValue: Resources.GetResource("ShowHide")), new UIPropertyCA<bool>(defaultValue: true)) 
		{
#pragma warning disable IDE0090
			_groupUJ = new VisibilityItem(this, null, "VisibilityGroup_UpperJaw", "VisibilityGroup_UpperJaw", null, 0, 0, null, null);
			_groupUJO = new VisibilityItem(this, null, "VisibilityGroup_OtherObjects", "VisibilityGroup_OtherObjects", null, 0, 0, null, null);
			_groupLJ = new VisibilityItem(this, null, "VisibilityGroup_LowerJaw", "VisibilityGroup_LowerJaw", null, 0, 0, null, null);
			_groupLJO = new VisibilityItem(this, null, "VisibilityGroup_OtherObjects", "VisibilityGroup_OtherObjects", null, 0, 0, null, null);
			_groupT = new VisibilityItem(this, null, "VisibilityGroup_Tools", "VisibilityGroup_Tools", null, 0, 0, null, null);
			_groupO = new VisibilityItem(this, null, "VisibilityGroup_OtherObjects", "VisibilityGroup_OtherObjects", null, 0, 0, null, null);
#pragma warning restore IDE0090

			// True while the app mode is WorkPlanShown or OrthoOverviewShown; NotGlobalView is its
			// negation.
			GlobalView = new UIPropertyS<bool>(UID(nameof(GlobalView)), UIAutoCompute.Get(Resources.AppModeProperty, am => am is UtilsCore.EAppMode.WorkPlanShown or UtilsCore.EAppMode.OrthoOverviewShown));
			NotGlobalView = new UIPropertyS<bool>(UID(nameof(NotGlobalView)), UIAutoCompute.Get(GlobalView, a => !a));

			// Reload runs only through this lazy event; every change source below calls
			// NotifyStateChange instead of Reload.
			var lazy = new LazyUICodeEvent(Reload);
			lazy.Delay = 250;
			_lazyUpdate = lazy;

			HideObjectsOnOrientation = new UIPropertyS<bool>(UID(nameof(HideObjectsOnOrientation)));
			SelectedPlane = new UIPropertyC<ClippingPlane>(UID(nameof(SelectedPlane)), new UIPropertyCA<ClippingPlane>(OnSelectedPlaneChanged, null, null, null, new IndexedOn<ClippingPlane>(() => Planes)), false);
			HelpCommand = new AsyncRelayCommand(HelpCommandRCCA, null, () => Dental.Utils.Controls.Help.OpenHelpAsync("Help_Visibility"));

			ResetCommand = new AsyncRelayCommand(RCCA(nameof(ResetCommand)), null, async () =>
			{
				foreach (var o in GetAllItems()) await o.RefreshAsync();
			});
			AddPlaneCommand = new AsyncRelayCommand(RCCA(nameof(AddPlaneCommand)), null, () => App.Current.D3DMain.AddClippingPlaneAsync());
			// With no selected plane the index passed is -1.
			RemovePlaneCommand = new AsyncRelayCommand(RCCA(nameof(RemovePlaneCommand)), null, () => App.Current.D3DMain.RemoveClippingPlaneAsync(SelectedPlane.Value?.SyncIndex ?? -1));
			DeselectPlaneCommand = new RelayCommand(RCCA(nameof(DeselectPlaneCommand)), null, () => SelectedPlane.Set(null));

			VisLibStateMachine.Instance.StateChanged.Event += (_, __) => _lazyUpdate.NotifyStateChange();
			ToolViewModelBase.SlotMatchingChanged += (_, __) => _lazyUpdate.NotifyStateChange();
			VisLibRendererFactory.MappingUpdated += (_, __) => _lazyUpdate.NotifyStateChange();
			TabTooltipKey.Set("Tab_Visibility_Tooltip");
			EmptyCmd = new RelayCommand(RCCA(nameof(EmptyCmd)), null, () => { });
		}

		public void BindToTarget(D3DApp target)
		{
			var copier = new PropertyTwoWaySetter<bool>(target.HideObjectsOnOrientation, HideObjectsOnOrientation);
			// Swapping in the new setter and disposing the one it replaces keeps a single two-way
			// link, so binding a second D3DApp drops the link to the first.
			var prev = Interlocked.Exchange(ref _copier, copier);
			prev?.Dispose();
		}

		private static string GetNameOf(eDentalObject o)
		{
			var name = o.DisplayName();
			// Falls back to the enum name when the display name is null, empty or whitespace.
			if (string.IsNullOrWhiteSpace(name)) name = o.ToString();
			return name;
		}

		public void AddCustomVI(string name, IAsyncPropertyByType<float> opacity, float desiredOpacity)
		{
			// Any entry holding the same opacity property object is removed first, so adding again
			// replaces the entry rather than duplicating it.
			_customVIs.UIRemoveAll(item => item.Opacity == opacity);
			_customVIs.UIAdd(new CustomVI(name, opacity, desiredOpacity));
			_lazyUpdate.NotifyStateChange();
		}

		public void RemoveCustomVI(IAsyncPropertyByType<float> opacity)
		{
			_customVIs.UIRemoveAll(item => item.Opacity == opacity);
			_lazyUpdate.NotifyStateChange();
		}

		private void AddItem(D3DApp target, ICollection<VisibilityItem> group, string title, eDentalObject? d, eToolObject? t, bool isChecked, IReadOnlyCollection<RendererBase> ds, IReadOnlyCollection<RendererBase> ts, RendererBase r = null)
		{
			// A missing dental or tool object is passed as the zero value of its enum.
			var item = new VisibilityItem(this, target, title, string.Empty, null, d ?? 0, t ?? 0, ds, ts, r);
			group.Add(item);
			// The check state is set without awaiting, and the item is already in the group when
			// it completes.
			item.IsChecked.SetAsync(isChecked).FireAndForget();
		}

		private void Reload(CancellationToken ct)
		{
			// Terms with custom lifetime management get no item.
			var states = StateMachine.Instance.EnumerateTerms();
			var sts = states.Where(h => !h.CustomLifetimeManagement);
			var target = App.Current.D3DMain;
			var ds = target.DList.GetValues();
			var ts = target.TList.GetValues();
			// Removing before adding keeps Reload, which runs many times, from stacking duplicate
			// subscriptions of this handler.
			target.TList.Updated.Event -= OnUpdatedOnEvent;
			target.TList.Updated.Event += OnUpdatedOnEvent;
			target.VList.Updated.Event -= OnUpdatedOnEvent;
			target.VList.Updated.Event += OnUpdatedOnEvent;

			var items = new List<VisibilityItem>();
			var td = Root.Value.MainVM.Value;

			var j = new List<VisibilityItem>();
			var ujo = new List<VisibilityItem>();
			var q = new List<VisibilityItem>();
			var loj = new List<VisibilityItem>();
			var vo = new List<VisibilityItem>();
			var t = new List<VisibilityItem>();
			// One list per mapped object: items whose term handle maps to another object collect
			// here and are later nested under that object's item.
			var srcs = new List<Tuple<eDentalObject, List<VisibilityItem>>>();

			foreach (var b in sts)
			{
				var bo = b.Handle;
				// A non-null mapping replaces the handle for slot lookup, jaw side, style and
				// renderer, while the label and the item's own object still use the original
				// handle.
				var mb = VisLibRendererFactory.CheckMapping(bo);
				if (!mb.IsNull()) bo = mb;

				// -2 marks no slot, including when there is no main view model. Upper objects with
				// a slot go to j and without one to ujo; lower ones go likewise to q and loj.
				var qj = td?.GetInputSlotOf(bo, true) ?? -2;
				List<VisibilityItem> sfx;
				if (bo.IsUpper())
				{
					if (qj != -2) sfx = j;
					else sfx = ujo;
				}
				else if (bo.IsLower())
				{
					if (qj != -2) sfx = q;
					else sfx = loj;
				}
				else sfx = vo;

				var es = VisLibStyler.Instance.GetStyle(bo);
				var op = es?.Opacity;
				// Visible when the style has an opacity above zero; an existing renderer's
				// IsVisible overrides that.
				var isVisible = op.HasValue && op.Value > 0;

				var rstr = target.GetRenderer<VisLibRendererBase>(bo);
				if (rstr != null) isVisible = rstr.IsVisible;

				var item = sfx;
				// Remapped terms go into the list for their mapped object instead of a jaw or
				// other list.
				if (b.Handle != bo)
				{
					var src = srcs.FirstOrDefault(s => s.Item1 == bo);
					if (src == null)
					{
						src = new(bo, new());
						srcs.Add(src);
					}
					item = src.Item2;
				}

				AddItem(
					target, item,
					ComputeXOfYLabel(rstr?.DataPath, GetNameOf(b.Handle)), b.Handle, default, isVisible,
					ds, ts);
			}

			if (td != null)
			{
				foreach (var modeled in td.ToolObjectsToRender)
				{
					var label = Resources.GetString(modeled.ToString());
					var text = string.IsNullOrWhiteSpace(label) ? modeled.ToString() : label;
					var es = VisLibStyler.Instance.GetStyle(modeled);
					var op = es?.Opacity;
					var isVisible = op.HasValue && op.Value > 0;
					var toolTarget = target.GetRenderer<VisLibRendererBase>(modeled);
					if (toolTarget != null) isVisible = toolTarget.IsVisible;

					AddItem(
						target, t,
						ComputeXOfYLabel(toolTarget?.DataPath, text), null, modeled, isVisible,
						ds, ts);
				}
			}

			var isms = target.VList.ToArray();
			// Renderers marked OmitFromShowHide are skipped. A Renderer_ resource string replaces
			// the tool-object name when present, and the formatted path is appended after a space.
			foreach (var r in isms)
			{
				if (r.OmitFromShowHide) continue;

				var name = r.CurrentToolObject.ToString();
				var key = ("Renderer_" + name);
				if (Resources.HasString(key))
					name = Resources.GetString(key);
				var subPath = r.FormattedPath;
				if (!string.IsNullOrEmpty(subPath)) name += " " + subPath;

				var es = VisLibStyler.Instance.GetStyle(r);
				var op = es?.Opacity;
				var isVisible = op.HasValue && op.Value > 0;
				if (r != null) isVisible = r.IsVisible;
				AddItem(target, vo, name, null, r.CurrentToolObject, isVisible, ds, ts, r);
			}

			// Drops mapped groups covered by another: when any item of group a matches group b
			// through MatchSubItems, b is removed and the scan restarts. Restarting after each
			// removal keeps the indices valid, and the loop repeats until a full pass removes
			// nothing.
			bool dc;
			do
			{
				dc = false;
				for (int i = 0; i < srcs.Count; i++)
				{
					var a = srcs[i];
					for (int m = 0; m < srcs.Count; m++)
					{
						var b = srcs[m];
						if (a.Item1 == b.Item1) continue;
						if (a.Item2.Any(s => s.MatchSubItems(b)))
						{
							dc = true;
							srcs.RemoveAt(m);
							break;
						}
					}
					if (dc) break;
				}
			}
			while (dc);

			foreach (var src in srcs)
			{
				var group = src.Item1;
				// A group is nested under the first item, searched in ujo, loj, j, q then vo,
				// whose DentalObject is the mapped object; with no such item its entries are not
				// shown.
				var dst = ujo.FirstOrDefault(l => l.DentalObject == group)
					?? loj.FirstOrDefault(l => l.DentalObject == group)
					?? j.FirstOrDefault(l => l.DentalObject == group)
					?? q.FirstOrDefault(l => l.DentalObject == group)
					?? vo.FirstOrDefault(l => l.DentalObject == group);
				if (dst == null) continue;
				JoinHierarchy(src.Item2, dst, null);
			}

			t.AddRange(_customVIs.Select(vi => new VisibilityItem(this, vi.Name, string.Empty, _groupT, vi.Opacity, vi.DesiredOpacity)));

			// Order matters: the other-object groups are added into j and q before those lists are
			// joined, so a jaw with only slotless objects still gets a jaw group. JoinHierarchy
			// skips empty lists, so groups without entries do not appear.
			JoinHierarchy(ujo, _groupUJO, j);
			JoinHierarchy(loj, _groupLJO, q);
			JoinHierarchy(j, _groupUJ, items);
			JoinHierarchy(q, _groupLJ, items);
			JoinHierarchy(vo, _groupO, items);
			JoinHierarchy(t, _groupT, items);

			// Objects is refilled in the order upper jaw, lower jaw, other, tools, leaving out
			// empty groups.
			Objects.Clear();
			foreach (var g in items) Objects.Add(g);
		}

		void OnUpdatedOnEvent(object s, IReadOnlyCollection<VisLibRendererBase> e) => _lazyUpdate.NotifyStateChange();

		/// <summary>
		/// Combines a data path x with a name y. An empty side yields the other, and a
		/// case-insensitive containment yields the longer string. A rooted path yields just y;
		/// otherwise the Object_XOfY resource formats both. For example, x "Crown" with y "crown
		/// 11" gives "crown 11".
		/// </summary>
		private static string ComputeXOfYLabel(string x, string y)
		{
			if (string.IsNullOrEmpty(x)) return y;
			if (string.IsNullOrEmpty(y)) return x;
			if (x.Contains(y, StringComparison.InvariantCultureIgnoreCase)) return x;
			if (y.Contains(x, StringComparison.InvariantCultureIgnoreCase)) return y;
			if (!string.IsNullOrEmpty(x) && !UtilsCore.IO.Legacy.IsPathRooted(x))
				y = Resources.GetString("Object_XOfY", x, y);
			return y;
		}

		/// <summary>
		/// Adds the list's items to the group item and, when a destination is given, adds the group
		/// there; an empty list leaves both untouched.
		/// </summary>
		private static void JoinHierarchy(IReadOnlyCollection<VisibilityItem> list, VisibilityItem group, ICollection<VisibilityItem> groupDst)
		{
			if (!list.Any()) return;
			group.AddItems(list);
			if (groupDst == null) return;
			groupDst.Add(group);
		}

		/// <summary>
		/// Flattens every top-level item with all its descendants; ToArray copies the top-level
		/// list at the moment of the call.
		/// </summary>
		private IEnumerable<VisibilityItem> GetAllItems() => Objects.ToArray().SelectMany(o => o.GetDescendantsAndSelf());

		public void BindPlanesData(D3DApp value)
		{
			// On each change the planes are appended to Planes and the last of them becomes
			// selected.
			value.ClippingPlanesChanged.Add(planes =>
			{
				Planes.UIAddRange(planes);
				SelectedPlane.Set(planes?.LastOrDefault());
				return Task.CompletedTask;
			});
		}

		public IRelayCommand ResetCommand { get; }
		public IRelayCommand AddPlaneCommand { get; }
		public IRelayCommand RemovePlaneCommand { get; }
		public IRelayCommand DeselectPlaneCommand { get; }
		public override bool Focusable => false;
		public IRelayCommand EmptyCmd { get; }

		internal static void OnSelectedPlaneChanged(bool enforce, UIPropertyBase<ClippingPlane> self)
		{
			// Clears Selected on the previously selected plane and sets it on the new one, so only
			// the chosen plane is flagged.
			self.GetAndResetPrevious()?.Selected.Set(false);
			self.Value?.Selected.Set(true);
		}

		/// <summary>
		/// Data for an extra tools entry: its label, the opacity property it drives and the desired
		/// opacity handed to its item.
		/// </summary>
		private class CustomVI
		{
			public readonly string Name;
			public readonly Dental.Utils.MVVM.ManagedProperties.IAsyncPropertyByType<float> Opacity;
			public readonly float DesiredOpacity;

			public CustomVI(string name, Dental.Utils.MVVM.ManagedProperties.IAsyncPropertyByType<float> opacity, float desiredOpacity)
			{
				Name = name;
				Opacity = opacity;
				DesiredOpacity = desiredOpacity;
			}
		}
	}
}
