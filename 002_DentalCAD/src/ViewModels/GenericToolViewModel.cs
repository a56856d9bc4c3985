/*
 * Lets the user pick a tool and then one of its input matches, and shows each input slot of that
 * match with the objects that could fill it. Choosing a tool refills the match list and selects
 * its first entry. Choosing a match runs Match.MakeMatch over its slots, wraps each slot in a
 * GenericInputSlot and rebuilds the slot list. When a slot's selection changes, the slot raises
 * SlotChanged and the tool matches again, keeping the choices of that slot and of those before it.
 * The objects of matched slots go into a shared visible set, which is shown non-grabbable and
 * hidden again on uninitialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLib.Managing;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// One candidate object for a slot. Its selection flag starts from the constructor argument.
    /// The flag's change action completes at once, so any reaction comes through the dependents
    /// that GenericInputSlot registers on it.
    /// </summary>
    public class GenericInputTerm : PropertyChangedBase
    {
        public readonly HandleEx Handle;
        public readonly AsyncUIPropertyS<bool> Selected;
        public GenericInputTerm(HandleEx handle, bool selected)
        {
            Handle = handle;
            Selected = new AsyncUIPropertyS<bool>(
                UID(nameof(Selected)),
                new AsyncUIPropertyCA<bool>(
                    (enforce, self) =>
                        Task.CompletedTask,
                    default,
                    selected));
        }
    }

    /// <summary>
    /// Wraps one InputSlot for the UI: its candidate inputs, the user's selection and the match
    /// state shown as an icon, brush and tooltip.
    /// </summary>
    public class GenericInputSlot : PropertyChangedBase
    {
        public readonly InputSlot InputSlot;
        public readonly bool SingleSelectionMode;
        public readonly ObservableCollection<GenericInputTerm> PossibleInputs = new ObservableCollection<GenericInputTerm>();
        public readonly AsyncUIPropertyS<int> SingleSelectionIndex;
        public readonly UIPropertyS<bool> Matched;
        public readonly UIPropertyS<bool> NotDetermined;
        private readonly List<HandleEx> _defaults = new List<HandleEx>();
        public readonly AsyncEventHandler<GenericInputSlot> SlotChanged = new AsyncEventHandler<GenericInputSlot>();
        public GenericInputSlot(InputSlot inputSlot)
        {
            InputSlot = inputSlot;
            // When InputSlot.Matches is exactly 1, the selection is kept as SingleSelectionIndex;
            // otherwise it is kept in each term's Selected flag, as OnSlotChangedAsync reads it.
            SingleSelectionMode = inputSlot.Matches == 1;
            // Any index change goes through OnSlotChangedAsync, which rebuilds Defaults and raises
            // SlotChanged.
            SingleSelectionIndex = new AsyncUIPropertyS<int>(
                UID(nameof(SingleSelectionIndex)),
                PossibleInputs.GetCA(
                    (enforce, self) =>
                        OnSlotChangedAsync()));
            PossibleInputs.BindIndexAndCollection(SingleSelectionIndex);
            // Setting Matched also notifies MatchIcon, MatchIconBrush and MatchTooltip, which are
            // computed from it.
            Matched = new UIPropertyS<bool>(
                UID(nameof(Matched)),
                new UIPropertyCA<bool>(
                    default,
                    default,
                    new[] { nameof(MatchIcon), nameof(MatchIconBrush), nameof(MatchTooltip) }));
            NotDetermined = new UIPropertyS<bool>(UID(nameof(NotDetermined)), null);
            // NotDetermined has no notification list of its own, so Matched is linked as its
            // dependent, since the display properties read both values.
            NotDetermined.AddDependentProperty(Matched);
            _defaults.Clear();
        }
        /// <summary>
        /// Rebuilds the candidate list from InputSlot after a match run: each entry of AllInputs
        /// becomes a term, selected if it is in Inputs. In single mode the index of the selected
        /// term is used (the last one if several, -1 if none). For example, AllInputs [a, b, c]
        /// with Inputs [b] gives index 1. The closing call passes true, so Defaults is refreshed
        /// without raising SlotChanged and the rebuild cannot start another match run.
        /// </summary>
        public async Task OnMatchUpdatedAsync()
        {
            var inputs = InputSlot.AllInputs.Select(i => 
                new GenericInputTerm( i, InputSlot.Inputs.Contains( i ) ) ).ToArray();
            PossibleInputs.UIDisposeAndAddRange(inputs);
            foreach (var i in inputs)
            {
                // Registers the slot's index as a dependent of every term's flag.
                i.Selected.AddDependentProperty(SingleSelectionIndex);
            }
            int selectedIndex = -1;
            if (SingleSelectionMode)
            {
                for (int index = 0; index < inputs.Length; index++)
                {
                    var i = inputs[index];
                    if( i.Selected.Value ) 
                    {
                        selectedIndex = index;
                    }
                }
            }
            await SingleSelectionIndex.SetAsync( selectedIndex, default, true, true );
            Update();
            await OnSlotChangedAsync(true);
        }
        /// <summary>
        /// Recomputes Defaults from the current UI selection. In single mode it holds only the
        /// indexed term, or nothing when the index is -1 or out of range; otherwise it holds every
        /// selected term in list order. Unless skipEvent is set, subscribers are then notified and
        /// can match again.
        /// </summary>
        public async Task OnSlotChangedAsync( bool skipEvent = false )
        {
            _defaults.Clear();
            var items = PossibleInputs.ToList();
            if( SingleSelectionMode ) 
            {
                int index = SingleSelectionIndex.Value;
                if( index >= 0 && index < items.Count )
                {
                    _defaults.Add( items[ index ].Handle );
                }
            }
            else 
            {
                foreach( var i in items ) 
                {
                    if( i.Selected.Value ) 
                    {
                        _defaults.Add( i.Handle );
                    }
                }
            }
            if( !skipEvent ) 
            {
                await SlotChanged.InvokeAsync( this );
            }
        }
        /// <summary>
        /// Returns an immutable copy, so callers do not see later Clear calls on the backing list.
        /// </summary>
        public IReadOnlyList<HandleEx> Defaults => _defaults.ToImmutableList();
        /// <summary>
        /// Copies the InputSlot's current NotDetermined and Matched state into the UI properties.
        /// </summary>
        public void Update()
        {
            NotDetermined.Set(InputSlot.NotDetermined, default, true, true);
            Matched.Set(InputSlot.Matched, default, true, true);
        }
        /// <summary>
        /// NotDetermined takes precedence over Matched; the brush and tooltip below check the two
        /// in the same order.
        /// </summary>
        public string MatchIcon => 
            NotDetermined.Value ? "\uF142" :
            Matched.Value ? "\uE001" : 
            "\uEA39";
        public SolidColorBrush MatchIconBrush => 
            NotDetermined.Value ? StateIconConverter12.WarningBrush :
            Matched.Value ? StateIconConverter12.SuccessBrush : StateIconConverter12.ErrorBrush;
        public string MatchTooltip => Resources.GetString(
            NotDetermined.Value ? "SlotMatch_Maybe" :
            Matched.Value ? "SlotMatch_Yes" : 
            "SlotMatch_No");
    }

    public class GenericToolViewModel : ToolViewModelBase
    {
        public readonly ObservableCollection<string> AvailableVMs = new ObservableCollection<string>();
        public readonly ObservableCollection<string> AvailableMatches = new ObservableCollection<string>();
        public readonly AsyncUIPropertyS<int> SelectedVMIndex;
        public readonly AsyncUIPropertyS<int> SelectedMatchIndex;
        public readonly ObservableCollection<GenericInputSlot> AvailableSlots = new ObservableCollection<GenericInputSlot>();
        public readonly UIPropertyS<bool> ShowMatchBox;
        public readonly UIPropertyS<bool> CanMatchAtAll;
        public readonly UIPropertyS<bool> MatchedAlready;
        /// <summary>
        /// Objects this tool is currently showing. GetStyle reads the set, UpdateVisualizationAsync
        /// rebuilds it, and UninitializeAsync hides and empties it.
        /// </summary>
        private readonly HashSet<eDentalObject> _visible = new HashSet<eDentalObject>();

        public GenericToolViewModel() : this(CtorArgs.Default) { }

        public GenericToolViewModel(CtorArgs args) : base(args)
        {
            // Changing the tool calls OnVMChangedAsync. That method sets SelectedMatchIndex, which
            // in turn runs OnMatchChangedAsync, so one pick rebuilds both lists.
            SelectedVMIndex = new AsyncUIPropertyS<int>(
                UID(nameof(SelectedVMIndex)), 
                AvailableVMs.GetCA( 
                    async (enforce, self) => 
                        await OnVMChangedAsync()) );
            AvailableVMs.BindIndexAndCollection(SelectedVMIndex);
            SelectedMatchIndex = new AsyncUIPropertyS<int>(
                UID(nameof(SelectedMatchIndex)),
                AvailableMatches.GetCA(
                    async (enforce, self) =>
                        await OnMatchChangedAsync()));
            AvailableMatches.BindIndexAndCollection(SelectedMatchIndex);
            ShowMatchBox = new UIPropertyS<bool>(UID(nameof(ShowMatchBox)), null);
            // CanMatchAtAll and MatchedAlready both notify the three tool-level display
            // properties, which read them.
            CanMatchAtAll = new UIPropertyS<bool>(
                UID(nameof(CanMatchAtAll)),
                new UIPropertyCA<bool>(
                    default,
                    default,
                    new string[] { nameof(MatchIcon), nameof(MatchIconBrush), nameof(MatchTooltip) }));
            MatchedAlready = new UIPropertyS<bool>(
                UID(nameof(MatchedAlready)),
                new UIPropertyCA<bool>(
                    default,
                    default,
                    new string[] { nameof(MatchIcon), nameof(MatchIconBrush), nameof(MatchTooltip) }));
        }

        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("SymbolImage_GenericVM");
        }
        
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Auto-executing tools leave the picker lists empty; RequiresGenericUI is false for
            // them.
            if (AutoExec) return;
            var vms = InputSlotsManager.Instance.EnumerateVMs();
            AvailableVMs.UIAddRange(vms.Select(DecorateVM));
            // Preselects this tool's own entry; IndexOf gives -1 if Id is not among the enumerated
            // tools.
            await SelectedVMIndex.SetAsync(vms.IndexOf(Id), true, true, true);
        }
        
        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            await base.UninitializeAsync(cleanupVisualization);
            using (new RegionByResource("Message_RefreshingGraphics"))
            {
                // The set is copied before it is cleared, so the loop does not run over a set that
                // is changing; objects with no renderer are skipped.
                var toRefresh = _visible.ToArray();
                _visible.Clear();
                foreach (var o in toRefresh)
                {
                    var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
                    if (r is null) continue;
                    await r.RefreshToStyle(Style.Invisible, false);
                }
            }
        }

        public override bool RequiresGenericUI => !AutoExec;

        /// <summary>
        /// When CanMatchAtAll is false, the display properties use their unmatched form regardless
        /// of anything else; otherwise MatchedAlready decides. The brush and tooltip follow the
        /// same order.
        /// </summary>
        public string MatchIcon =>
            !CanMatchAtAll.Value ? "\uEA39" :
            MatchedAlready.Value ? "\uE001" :
            "\uE814";
        public SolidColorBrush MatchIconBrush => 
            !CanMatchAtAll.Value ? StateIconConverter12.ErrorBrush :
            MatchedAlready.Value ? StateIconConverter12.SuccessBrush : StateIconConverter12.WarningBrush;
        public string MatchTooltip => Resources.GetString(
            !CanMatchAtAll.Value ? "CompleteMatch_Never" :
            MatchedAlready.Value ? "CompleteMatch_Yes" :
            "CompleteMatch_No");
        /// <summary>
        /// Maps the list index back to a tool by enumerating again, so EnumerateVMs must return the
        /// same order it had when AvailableVMs was filled. An index of -1 gives default(ETools).
        /// </summary>
        private ETools GetVM()
        {
            int index = SelectedVMIndex.Value;
            if (-1 == index) return default;
            return InputSlotsManager.Instance.EnumerateVMs()[index];
        }
        private async Task OnVMChangedAsync()
        {
            // The indexer may give null, in which case the match list becomes empty.
            var inputSlots = InputSlotsManager.Instance[GetVM()];
            var representations = inputSlots?.Matches.Select(DecorateMatch).ToArray() ?? Array.Empty<string>();
            AvailableMatches.UIAddRange(representations, true);
            // The match picker is shown only when there is a choice, that is, two or more matches.
            ShowMatchBox.Set(representations.Length > 1, default, true, true);
            // Selects the first match, or -1 when there is none, which leaves the slot list empty
            // in OnMatchChangedAsync.
            await SelectedMatchIndex.SetAsync(representations.Any() ? 0 : -1, true, true, true);
        }
        private async Task OnMatchChangedAsync()
        {
            var inputSlots = InputSlotsManager.Instance[GetVM()];
            var index = SelectedMatchIndex.Value;
            var match = index == -1 ? null : inputSlots?.Matches[index];
            bool matched = false;
            var newSlots = new List<GenericInputSlot>();
            if( match is not null ) 
            {
                // Only objects with a visible renderer count as available. The result says whether
                // the whole match succeeded; each slot then reads the state left in its own
                // InputSlot.
                matched = Match<HandleEx>.MakeMatch( 
                    match.InputSlots, 
                    StateMachine.Instance, h => App.Current.D3DMain.HasVisibleRenderer(h.Handle) );
                var genericSlots = match.InputSlots.Select( s=>new GenericInputSlot( s ) ).ToArray();
                await genericSlots.Select( s=>s.OnMatchUpdatedAsync() ).WhenAllNonNull();
                newSlots.AddRange( genericSlots );
                foreach( var s in newSlots ) 
                {
                    // The handler is attached only after every slot has been built, so the build
                    // itself cannot start a match run.
                    s.SlotChanged.Add( OnSlotChangedAsync );
                }
            }
            AvailableSlots.UIDisposeAndAddRange(newSlots);
            // Matching stays possible unless some slot is both unmatched and without any
            // candidate. For example, slots that are (matched), (unmatched, 2 candidates) and
            // (unmatched, 0 candidates) give false. An empty slot list gives true.
            bool canMatchAtAll = true;
            foreach( var s in newSlots ) 
            {
                if( s.Matched.Value ) 
                {
                    continue;
                }
                if( s.PossibleInputs.Any() ) 
                {
                    continue;
                }
                canMatchAtAll = false;
                break;
            }
            CanMatchAtAll.Set(canMatchAtAll, default, true, true);
            MatchedAlready.Set(matched, default, true, true);
            await UpdateVisualizationAsync();
        }
        /// <summary>
        /// Matches again after the user edits src. Slots up to and including src pass their current
        /// Defaults; later slots pass null. With three slots and src second, the defaults are [d0,
        /// d1, null]. If src is not in the list, index is -1 and every entry is null. Earlier slots
        /// then only refresh their state, while later slots rebuild their candidates from the new
        /// result.
        /// </summary>
        private async Task OnSlotChangedAsync( GenericInputSlot src )
        {
            var slots = AvailableSlots.ToList();
            var index = slots.IndexOf(src);
            var defaults = new List<IReadOnlyList<HandleEx>>();
            for (int i = 0; i < slots.Count; i++)
            {
                var s = slots[i];
                if( i <= index ) 
                {
                    defaults.Add( s.Defaults );
                }
                else 
                {
                    defaults.Add( null );
                }
            }
            bool matched = Match<HandleEx>.MakeMatch( 
                slots.Select(s => s.InputSlot).ToList(), 
                StateMachine.Instance, 
                h => App.Current.D3DMain.HasVisibleRenderer(h.Handle), 
                false, 
                defaults );
            for (int i = 0; i < slots.Count; i++)
            {
                var s = slots[i];
                if( i <= index ) 
                {
                    s.Update();
                }
                else 
                {
                    await s.OnMatchUpdatedAsync();
                }
            }
            MatchedAlready.Set(matched, default, true, true);
            await UpdateVisualizationAsync();
        }

        /// <summary>
        /// Shows a match as its parsed results joined by commas.
        /// </summary>
        private static string DecorateMatch(XMLMatch m) => 
            String.Join(", ", m.ParsedResults());
        
        /// <summary>
        /// Looks up the localized title stored under the key VM_&lt;tool&gt;_Title.
        /// </summary>
        private static string DecorateVM(ETools t) => 
            Resources.GetString($"VM_{t}_Title");
        
        /// <summary>
        /// Objects in the visible set are shown but cannot be grabbed singly or as a whole; all
        /// other objects get the base style.
        /// </summary>
        public override Style GetStyle(eDentalObject o) =>
            _visible.Contains(o) ? new Style(true) { CanGrab = false, CanGrabAsWhole = false } : base.GetStyle(o);
        
        /// <summary>
        /// Hides every object shown before, collects the inputs of every matched slot into
        /// _visible, and shows those objects non-grabbable.
        /// </summary>
        private async Task UpdateVisualizationAsync()
        {
            using (new RegionByResource("Message_RefreshingGraphics"))
            {
                var toRefresh = _visible.ToArray();
                _visible.Clear();
                foreach (var o in toRefresh)
                {
                    var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
                    if (r is null) continue;
                    await r.RefreshToStyle(Style.Invisible, false);
                }
                var slots = AvailableSlots.ToList();
                foreach (var slot in slots)
                {
                    if (!slot.InputSlot.Matched) continue;
                    _visible.UnionWith(slot.InputSlot.Inputs.Select(h => h.Handle));
                }
                // Takes the default value out of the set, so it is never fetched or restyled.
                _visible.Remove(default);
                var staticVisible = new Style(true) { CanGrab = false, CanGrabAsWhole = false };

                toRefresh = _visible.ToArray();
                foreach (var o in toRefresh)
                {
                    var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
                    if (r is null)
                    {
                        // An object with no renderer is fetched rather than restyled. It stays in
                        // _visible, so GetStyle reports the visible style for it.
                        await App.Current.D3DMain.FetchObjectAsync(o);
                        continue;
                    }
                    await r.RefreshToStyle(staticVisible, false);
                }
            }
        }
    }
}
