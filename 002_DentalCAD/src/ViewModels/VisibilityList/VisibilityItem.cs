/*
 * Builds and maintains a tree of visibility entries, each tied to a dental object, a tool object,
 * a renderer or an opacity property, and keeps their check states consistent in both directions.
 * An IsChecked change not made from code runs UpdateHierarchyAsync, which pushes the new
 * visibility down to every item beneath and into the 3D scene. Child changes flow up through
 * UpdateFromChildrenAsync, which turns mixed children into an indeterminate parent. The tree lives
 * in _fieldObjects and _parent, which LinkToParent and AddItems keep in step, and column widths
 * shrink with depth via GetAscendants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Application3D;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Task = System.Threading.Tasks.Task;



namespace Dental.CAD.ViewModels.VisibilityList;

public partial class VisibilityItem : PropertyChangedBase
{
    public readonly VisibilityWidgetViewModel Root;

    private readonly ObservableCollection<VisibilityItem> _fieldObjects = new();
    /// <summary>
    /// Creates an empty top entry with no title, key, parent or bound object.
    /// </summary>
    public VisibilityItem(VisibilityWidgetViewModel root)
        : this(root, null,
            string.Empty, string.Empty, null,
            default(eDentalObject), default(eToolObject))
    {
    }

    public ObservableCollection<VisibilityItem> Objects => _fieldObjects;

    private readonly ChangeResponse<float> _opacityResponse;

    /// <summary>
    /// Builds an entry driven by an opacity property. Its check state starts as opacity &gt; 0, _vi
    /// marks it so UpdateHierarchyAsync sets its opacity, and it does not add itself to the
    /// parent's Objects.
    /// </summary>
    public VisibilityItem(VisibilityWidgetViewModel root,
        string title, string key, VisibilityItem? parent,
        IAsyncPropertyByType<float> opacity, float desiredOpacity)
    {
        _vi = true;
        Root = root;

        _desiredOpacity = desiredOpacity;
        _opacity        = opacity;

        _target = null;
        _parent = parent;

        _dentalObject = default;
        _toolObject   = default;
        _rObject      = null;

        Title = title;
        Key   = key;

        DisplayName = new(UID(nameof(DisplayName)),
            UIAutoCompute.Get(() => !string.IsNullOrEmpty(Key) ? Resources.GetString(Key) : Title), false);
        Translate(DisplayName);

        IsThreeState = new(UID(nameof(IsThreeState)));

        IsChecked = new(UID(nameof(IsChecked)),
            new(async (_, fromCode, self) => { if (!fromCode) await UpdateHierarchyAsync(); }, null,
                opacity.ReadonlyValue > 0));

        // Keeps IsChecked in step with later opacity changes. Only this constructor creates the
        // response, which is why DisposeManaged checks it for null.
        _opacityResponse = new(_opacity,
            p => Task.Run(() => IsChecked.SetAsync(p.ReadonlyValue > 0, false, false, true)));

        // With WizardWidth 400 and two ancestors: max(100, 400 - 80 + 25 - 31) = 314, while
        // ShrunkWidthD gives 289.
        FullWidthD = new(UID(nameof(FullWidthD)),
            UIAutoCompute.Get(Root.WizardWidth,
                ww => Math.Max(100, ww - 80 + 25 - GetAscendants().Count * LevelShift)));

        ShrunkWidthD = new(UID(nameof(ShrunkWidthD)),
            UIAutoCompute.Get(Root.WizardWidth,
                ww => Math.Max(100, ww - 80 - GetAscendants().Count * LevelShift)));

        ShrunkWidth = new(UID(nameof(ShrunkWidth)),
            UIAutoCompute.Get(ShrunkWidthD, w => new GridLength(w)));
    }


    readonly bool         _vi;
    /// <summary>
    /// Builds an entry bound to a dental object, tool object or renderer, and adds it to the
    /// parent's Objects straight away.
    /// </summary>
    public VisibilityItem(VisibilityWidgetViewModel root,
        D3DApp? target, string title, string key, VisibilityItem? parent,
        eDentalObject d = default, eToolObject t = default,
        IReadOnlyCollection<RendererBase>? ds = null, IReadOnlyCollection<RendererBase>? ts = null, RendererBase? r = null)
    {
        _vi = false;

        Root = root;

        _desiredOpacity = 0;
        _opacity        = null;

        _target = target;
        _parent = parent;

        parent?.Objects.UIAdd(this);

        _dentalObject = d;
        _toolObject   = t;

        _rObject = r;

        // Order matters here. A non-null explicit renderer is applied last and overrides the list
        // lookups, and the renderer must be bound before IsChecked reads its visibility below.
        RebindD(ds);
        RebindT(ts);
        if (r != null)
            ChangeRenderer(r);

        Title = title;
        Key   = key;

        DisplayName = new(UID(nameof(DisplayName)),
            UIAutoCompute.Get(() => !string.IsNullOrEmpty(Key) ? Resources.GetString(Key) : Title), false);
        Translate(DisplayName);

        IsThreeState = new(UID(nameof(IsThreeState)));

        IsChecked = new(UID(nameof(IsChecked)),
            new(async (_, fromCode, self) => { if (!fromCode) await UpdateHierarchyAsync(); },
                (newValue, self) =>
                {
                    // Three-state display stays on exactly while the value is null.
                    IsThreeState.Set(newValue == null);
                    return newValue;
                }, _renderer?.IsVisible));
        // Rebinds whenever the target's lists update; DisposeManaged removes these handlers.
        if (_target is not null)
        {
            _target.DList.Updated.Event += OnDListUpdatedOnEvent;
            _target.TList.Updated.Event += OnTListUpdatedOnEvent;
        }

        FullWidthD = new(UID(nameof(FullWidthD)),
            UIAutoCompute.Get(Root.WizardWidth,
                ww => Math.Max(100, ww - 80 + 25 - GetAscendants().Count * LevelShift)));

        ShrunkWidthD = new(UID(nameof(ShrunkWidthD)),
            UIAutoCompute.Get(Root.WizardWidth,
                ww => Math.Max(100, ww - 80 - GetAscendants().Count * LevelShift)));

        ShrunkWidth = new(UID(nameof(ShrunkWidth)),
            UIAutoCompute.Get(ShrunkWidthD, w => new GridLength(w)));
    }


    private void OnDListUpdatedOnEvent(object? s, IReadOnlyCollection<RendererBase> e) => RebindD(e);

    private void OnTListUpdatedOnEvent(object? s, IReadOnlyCollection<RendererBase> e) => RebindT(e);

    protected override void DisposeManaged()
    {
        _opacityResponse?.Dispose();
        if (_target is not null)
        {
            _target.DList.Updated.Event -= OnDListUpdatedOnEvent;
            _target.TList.Updated.Event -= OnTListUpdatedOnEvent;
        }
        base.DisposeManaged();
    }


    /// <summary>
    /// Completes at once when no renderer is bound.
    /// </summary>
    public Task RefreshAsync() => _renderer?.RefreshToStyle() ?? Task.CompletedTask;

    public eDentalObject DentalObject => _dentalObject;


    #region Graph

    /// <summary>
    /// Swaps the parent atomically and moves the item between the parents' child lists. skipAdding
    /// leaves the add to a caller that adds in bulk.
    /// </summary>
    private void LinkToParent(VisibilityItem? parent, bool skipAdding = false)
    {
        var previous = Interlocked.Exchange(ref _parent, parent);
        if (previous == parent)
            return;

        previous?._fieldObjects.UIRemove(this);
        if (!skipAdding)
            parent?._fieldObjects.UIAdd(this);
    }

    public void AddItems(IEnumerable<VisibilityItem> items)
    {
        var a = items as VisibilityItem[] ?? items.ToArray();

        if (a.Any())
        {
            // Childless items come first, then parents with a dental object, then parents without
            // one, with ties broken by ordinal title. For example, leaf "B", group "A" with a
            // dental object and group "C" without one sort as B, A, C.
            if (a.Length > 1)
                Array.Sort(a, (a, b) =>
                {
                    int pa = (a._fieldObjects.Any() ? 1 + (a._dentalObject == default ? 1 : 0) : 0),
                        pb = (b._fieldObjects.Any() ? 1 + (b._dentalObject == default ? 1 : 0) : 0);

                    int r = pa.CompareTo(pb);
                    return r != 0 ? r : String.Compare(a.Title, b.Title, StringComparison.Ordinal);
                });

            foreach (var item in a)
                item.LinkToParent(this, true);
        }

        // Runs even when the input is empty; afterwards the check state is recomputed from the
        // children without waiting.
        _fieldObjects.UIAddRange(a, true);

        AsyncTasks.FireAndForget(UpdateFromChildrenAsync());
    }

    /// <summary>
    /// GetAscendants lists the nearest parent first, so each level recomputes after the level below
    /// it.
    /// </summary>
    private async Task UpdateAscendantsAsync()
    {
        foreach (var item in GetAscendants())
            await item.UpdateFromChildrenAsync();
    }

    /// <summary>
    /// Does nothing while IsChecked is null. Otherwise applies the value to every object bound at
    /// or beneath this item.
    /// </summary>
    protected async Task UpdateHierarchyAsync()
    {
        var visibility = IsChecked.Value;
        if (visibility.HasValue)
        {
            bool vis = visibility.Value;
            var  desc = GetDescendantsAndSelf().ToArray();

            // Default keys and null renderers are dropped, and Distinct makes each shared object
            // change only once.
            var affectedDs = desc.Select(d => d._dentalObject).Distinct().Except([default]).ToArray();
            var affectedTs = desc.Select(d => d._toolObject).Distinct().Except([default]).ToArray();
            var affectedRs = desc.Select(d => d._rObject).Distinct().Except([null]).ToArray();
            var affectedOs = desc.Where(d => d._vi).Distinct().Except([null]).ToArray();

            if (affectedDs.Any() || affectedTs.Any() || affectedRs.Any() || affectedOs.Any())
            {
                using var _ = new BusyMessage.RegionByResource("Message_VisibilityAdjustment");

                // Dental and tool objects are changed on the application's main 3D view, not on
                // _target.
                var target = App.Current.D3DMain;

                foreach (var o in affectedDs)
                    await SetVisibilityAsync(vis, o, d => target.GetVisibilityDObject(d),
                        (f, d, b) => target.ShowHideDObjectAsync(d, f, b));

                foreach (var o in affectedTs)
                    await SetVisibilityAsync(vis, o, d => target.GetVisibilityTObject(d),
                        (f, d, b) => target.ShowHideTObjectAsync(d, f, b));

                foreach (var o in affectedRs)
                    await SetVisibilityAsync(vis, o, d => d?.Opacity,
                        (f, d, b) => d?.RefreshToStyle(new() { Opacity = f }, b) ?? Task.CompletedTask);

                foreach (var o in affectedOs)
                {
                    if (o._opacity is null)
                        continue;
                    await o._opacity.SetAsync(vis ? o._desiredOpacity : 0);
                }
            }

            // Next, the same value goes to this item's opacity and to every descendant's check
            // state, and then the root's listeners are notified.
            if (_opacity is not null)
                await _opacity.SetAsync(vis ? _desiredOpacity : 0);
            foreach (var d in desc)
                await d.IsChecked.SetAsync(vis);

            Root.OnChange.Invoke();
        }
    }

    /// <summary>
    /// Showing first applies opacity 1 with false, then retries with true if the object still reads
    /// 0 or less; a null reading skips the retry. Hiding applies 0 with true directly.
    /// </summary>
    private static async Task SetVisibilityAsync<T>(
        bool vis, T key, Func<T, float?> getter, Func<float, T, bool, Task> setterAsync)
    {
        if (vis)
        {
            await setterAsync(1, key, false);

            float? opacity = getter(key);
            if (opacity <= 0)
                await setterAsync(1, key, true);
        }
        else
            await setterAsync(0, key, true);
    }

    /// <summary>
    /// Derives a tri-state from the children: all true gives true, all false gives false, and any
    /// mix or any null child gives null, so [true, false] gives null. With no children, or only
    /// this item itself, the state is left unchanged.
    /// </summary>
    public Task UpdateFromChildrenAsync()
    {
        var a = _fieldObjects.ToArray();
        if (a.Length == 0)
            return Task.CompletedTask;

        bool t = false, f = false;
        foreach (VisibilityItem o in a)
        {
            if (o == this)
                continue;
            switch (o.IsChecked.Value)
            {
                case null:
                    f = t = true;
                    break;
                case false:
                    f = true;
                    break;
                case true:
                    t = true;
                    break;
            }
        }

        if (!f && !t)
            return Task.CompletedTask;

        bool? vis = null;
        if (f && !t)
            vis = false;
        if (!f)
            vis = true;

        return IsChecked.SetAsync(vis);
    }

    /// <summary>
    /// Returns the chain from the nearest parent up to the top, built recursively; an item with no
    /// parent gets an empty list.
    /// </summary>
    public IList<VisibilityItem> GetAscendants()
    {
        var v = _parent;
        if (v is null)
            return new List<VisibilityItem>();

        var r = v.GetAscendants();
        r.Insert(0, v);
        return r;
    }

    /// <summary>
    /// Walks the children depth-first, with Union removing duplicates and placing this item after
    /// its descendants.
    /// </summary>
    public IEnumerable<VisibilityItem> GetDescendantsAndSelf()
    {
        var a = _fieldObjects.ToArray();
        return a.SelectMany(o => o.GetDescendantsAndSelf()).Union([this]);
    }

    #endregion


    /// <summary>
    /// Searches the children first, depth-first, and stops at the first match. The matching item
    /// takes the list via AddItems, so Item2 is attached at most once.
    /// </summary>
    public bool MatchSubItems(Tuple<eDentalObject, List<VisibilityItem>> item)
    {
        if (_fieldObjects.Any(s => s.MatchSubItems(item)))
            return true;
        if (_dentalObject != item.Item1)
            return false;
        AddItems(item.Item2);
        return true;
    }
}
