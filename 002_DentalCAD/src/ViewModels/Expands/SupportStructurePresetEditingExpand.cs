/*
 * Provides the support-structure preset editing panel on top of the generic preset base, with a
 * sub view-model that edits the active preset's parameters. The constructor wires the sub
 * view-model to CallbackAsync and builds a Focused property: gaining focus highlights the selected
 * preset and hides preparation areas, while losing focus restores preparation areas and
 * point-preset selection. OnPresetIndexChangedAsync loads the chosen preset into the sub
 * view-model and sets _hasActivePreset, which CallbackAsync checks before forwarding edits to
 * OnChangeAsync. Most lifecycle overrides do nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.Parameters;
using System.Text.Json;
using Newtonsoft.Json;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.ViewModels.PrSt;

namespace Dental.CAD.ViewModels.Expands
{
  public class SupportStructurePresetEditingExpand : PresetsExpandBase<SupportStructurePreset, DeletablePresetBase<SupportStructurePreset>>
  {

    // Properties

    private readonly PSSupportsVM _root;

    public readonly PSPresetEditingVM SubVM;

    public readonly ObservableCollection<SupportStructurePreset> DynamicLegend;

    /// <summary>
    /// False until OnPresetIndexChangedAsync has finished loading a non-null preset; while false,
    /// CallbackAsync drops parameter changes.
    /// </summary>
    bool _hasActivePreset;

    public bool InPresetting => _inPresetting.Value;

    // Constructor

    public SupportStructurePresetEditingExpand(PSSupportsVM root)
      : base(root)
    {
      _root = root;
      SubVM = new PSPresetEditingVM(CallbackAsync);
      PrintStudioCore core = PrintStudioCore.Instance;
      DynamicLegend = core.UsedSSPresetsWithOverhangs;
      PropertyOneWaySetter<string> highlightColorSetter = new(core.HighlightPresetColor, SubVM.Color);
      // Property Focused

      Focused = new(
        UID( nameof(Focused) ),
        new(
          async( enforce, self ) =>
          {
            if( self.Value )
            {
              // The selection is run with an always-false predicate and then an always-true one.
              await PresetsHelper.SelectAsync( p => false, false );
              await PresetsHelper.SelectAsync( p => true, false );
              core.HighlightPreset.Set(PresetsHelper.GetValue()?.Name);
              await core.UpdateMaterialsAsync();
              core.ResetCanGrabRegions();
              core.HidePreparationAreas();
            }
            else
            {
              core.HighlightPreparationAreas();
              // The selected name and the preset count are read before any await, so later steps
              // use values from before focus was lost.
              string selectedPreset = PresetsHelper.GetValue()?.Name;
              bool manyPresets = Presets.Count > 1;
              core.HighlightPreset.Set(null);
              await core.UpdateMaterialsAsync();
              await SubVM.HoldOffAsync();
              // Wait for interphase dynamics
              await _root.PointPresets.WaitOperationsCompletionAsync();
              // The non-short-circuit | makes the predicate true for every item when more than one
              // preset exists; with a single preset, only items whose name equals the previously
              // selected name match, and a null name matches only items with a null name.
              await _root.PointPresetsHelper.SelectAsync( d => string.Equals( d?.Name, selectedPreset ) | manyPresets, false, false );
              core.HighlightPreset.Set(null);
              core.SetCanGrabRegions();
            }
          }
         ) );

      // Property ShowModificationInfo

      ShowModificationInfo = new(UID( nameof( ShowModificationInfo ) ), UIAutoCompute.Get(
        core.ModifiedOverhangPointsSet,
        core.ModifiedStabilitiesPointsSet,
        ( a, b ) => a | b ));
    }

    protected override async Task OnPresetIndexChangedAsync()
    {
      PrintStudioCore core = PrintStudioCore.Instance;
      // Cleared before awaiting ActivePresetAsync, so parameter callbacks raised while the sub
      // view-model loads the preset are ignored; it becomes true only after materials are updated,
      // and stays false when no preset is selected.
      _hasActivePreset = false;
      SupportStructurePreset preset = PresetsHelper.GetValue();
      if( preset is not null )
      {
        await SubVM.ActivePresetAsync(preset);
        core.HighlightPreset.Set(preset.Name);
        await core.UpdateMaterialsAsync();
        _hasActivePreset = true;
      }
    }

    // Overrides

    public override ObservableCollection<SupportStructurePreset> Presets => PrintStudioCore.Instance.UsedSSPresets;

    /// <summary>
    /// Presets and UsedPresets return the same core collection.
    /// </summary>
    public override ObservableCollection<SupportStructurePreset> UsedPresets => PrintStudioCore.Instance.UsedSSPresets;

    public override DataManager<SupportStructurePreset> Manager => SupportStructurePresetManager.Instance;

    public override string GetResourceNameSpace() => "Expand_SupportStructurePresetEditingExpand_";

    // Overrides protected

    protected override SupportStructurePreset Lock( SupportStructurePreset o, string name ) => o.Lock(name);

    /// <summary>
    /// Curve presets default to "Polyline"; all other presets default to "Medium".
    /// </summary>
    protected override string GetDefaultName( SupportStructurePreset o ) => o.IsCurvePreset ? "Polyline" : "Medium";

    /// <summary>
    /// Adds a history entry with the preset's display name, passing SPOnly and COnly, which are
    /// both false here.
    /// </summary>
    protected override Task OnLockingAsync( SupportStructurePreset o ) => _root.ExternalCallbackAsync( "HistoryItem_PSSupports_Parameter_LockedPreset".FormatResourceStringWithValues( null, o.DisplayName.Value ), SPOnly, COnly );

    protected override Task OnDeletingAsync( SupportStructurePreset o ) => _root.ExternalCallbackAsync( "HistoryItem_PSSupports_DeletedPreset".FormatResourceStringWithValues( null, o.DisplayName.Value ), SPOnly, COnly );

    protected override DeletablePresetBase<SupportStructurePreset> GenItem( SupportStructurePreset data, PresetsExpandBase<SupportStructurePreset, DeletablePresetBase<SupportStructurePreset>> context ) => new DeletableSSPreset(data, context);

    protected override Task HoldOffAsync() => SubVM.HoldOffAsync();

    protected override async Task<SupportStructurePreset> GenAndPatchAsync( string newName, SupportStructurePreset oldPreset )
    {
      // Built-in or locked presets are not changed: the sub view-model generates a new preset
      // under newName. Editable presets are patched in place from the sub view-model and returned
      // as the same object, so the manager's patch call then receives one object as both old and
      // new.
      SupportStructurePreset newPreset = (oldPreset.BuiltIn || oldPreset.Locked) ? SubVM.GeneratePreset( oldPreset, newName ) : oldPreset;
      if( !oldPreset.BuiltIn && !oldPreset.Locked ) SubVM.PatchPreset( oldPreset );
      await Manager.PatchAsync( oldPreset, newPreset );
      return newPreset;
    }

    protected override bool SPOnly => false;

    protected override bool COnly => false;

    // Overrides public

    public override Task InitializeAsync()
    {
      // Only the sub view-model needs setup; the task is already complete when returned.
      SubVM.Init();
      return Task.CompletedTask;
    }

    public override Task OnHidingAsync() => Task.CompletedTask;

    public override Task OnShowingAsync() => Task.CompletedTask;

    public override Task RestoreStateAsync( RestoreToolStateMessage e ) => Task.CompletedTask;

    public override void CollectOptionalParameters( Dictionary<string, object> parameters ) { }

    /// <summary>
    /// Always reports success without doing any work.
    /// </summary>
    public override Task<bool> ExecuteAsync() => Task.FromResult( true );

    public override Task UndoExecuteAsync() => Task.CompletedTask;

    public override void SaveSettings() { }

    public override Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

    /// <summary>
    /// Returns null because this panel exposes no Active property.
    /// </summary>
    public override ISyncPropertyByType<bool> Active => null;

    public override AsyncUIPropertyS<bool> Focused { get; }

    public override string ExpandType => "Expand_SupportStructurePresetEditingExpand";

    public override string ExpandIcon => null;

    public override EAppMode? License => null;

    Task CallbackAsync(IValueParameter p)
    {
      // Changes are ignored when the parameter is on hold, while the sub view-model is applying
      // values itself, or before a preset has been activated; a null parameter passes the first
      // check.
      if( p is not null && p.Hold ) return Task.CompletedTask;
      if( SubVM.InSetting ) return Task.CompletedTask;
      if( !_hasActivePreset ) return Task.CompletedTask;
      return OnChangeAsync(_inPresetting);
    }

    /// <summary>
    /// True when either the modified overhang points set or the modified stabilities points set is
    /// true, recomputed from those two values.
    /// </summary>
    public readonly UIPropertyS<bool> ShowModificationInfo;
  }
}
