/*
 * Lets the user pick a paired upper and lower tooth set from the Solbenor library, narrow the list
 * with drop-down filters, place the set on the jaws and check the placement against bases and
 * milling blanks before it is applied. The class fills the hooks of its base item view model:
 * RefreshFilterList builds the filter lists, each selected-index property re-runs
 * FilterTeethmasterResultAsync when it changes, and Prefilter reads those indices to cut down the
 * model list. Two articulator expands share the jaw renderers, and SwitchFAAsync restyles those
 * renderers to match whichever expand has focus. Three correction-plane toggles feed two derived
 * visibility properties, which GetCorrectionPlanes reads, and any toggle change re-sends the plane
 * set through ShowCorrectionPlanes. The decoupled lower/upper transform state is written into the
 * tool-state parameters and read back by RestoreToolStateAsync.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Numerics;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.History;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.DataServices;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Managing;
using Dental.VisLib.Messages;
using Dental.VisLib.Models;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.Core;
using System.IO.Compression;
using Dental.VisLibPP.Application3D;
using Microsoft.UI;

namespace Dental.CAD.ViewModels.Baltic;

using Tools = Dental.CAD.Tools.Tools;
using static Dental.Utils.BusyMessage;

public class TeethmasterViewModel : BaseItemViewModel<Solbenor, Teethmaster> {

  #region Constructor

  /// <summary>
  /// Each filter list pairs a display value with a flag. RefreshFilterList puts a (null, false)
  /// placeholder at index 0, so real values start at index 1.
  /// </summary>
  public readonly ObservableCollection<Tuple<string, bool>> FamilyFilters = [];
  public readonly ObservableCollection<Tuple<string, bool>> TeethShapeFilters = [];
  public readonly ObservableCollection<Tuple<string, bool>> SizeFilters = [];
  public readonly ObservableCollection<Tuple<string, bool>> ArcWidthFilters = [];
  public readonly ObservableCollection<Tuple<string, bool>> NumberFilters = [];
  public readonly ObservableCollection<Tuple<string, bool>> ConfigurationFilters = [];

  /// <summary>
  /// Index into the matching filter list. -1 and 0 both mean "no filter", because Prefilter only
  /// applies indices above 0 and resets a placeholder selection of 0 back to -1.
  /// </summary>
  public readonly AsyncUIPropertyS<int> SelectedFamilyFilterIndex;
  public readonly AsyncUIPropertyS<int> SelectedTeethShapeFilterIndex;
  public readonly AsyncUIPropertyS<int> SelectedSizeFilterIndex;
  public readonly AsyncUIPropertyS<int> SelectedArcWidthFilterIndex;
  public readonly AsyncUIPropertyS<int> SelectedNumberFilterIndex;
  public readonly AsyncUIPropertyS<int> SelectedConfigurationFilterIndex;

  public TeethmasterViewModel() : this(CtorArgs.Default) { }

  public TeethmasterViewModel(CtorArgs args) : base(args) {

    BestPositionCmd = new AsyncRelayCommand(RCCA("BestPositionCmd"), null, BestPositionImplAsync);

    // Both articulator expands get the same external settings and the same SwitchFAAsync and
    // HackAsync callbacks. This settings expand starts with both opacities at 1.
    ArticulatorSettingsExpand = new ArticulatorSettingsExpand(this, SwitchFAAsync, hackAsync: HackAsync) {
      ExtKeepWorld = true,
      ExtMovingObject = 0L,
      ExtFixedObject = 0L,
      ExtComputeCollisions = true,
      ExternalVisibilityHandling = true
    };

    ArticulatorSettingsExpand.DesiredOpacity.Set(1f);
    ArticulatorSettingsExpand.VisibleDesiredOpacity.Set(1f);
    Expands.Add(ArticulatorSettingsExpand);
    VisibleExpands.UIAdd(ArticulatorSettingsExpand);

    ArticulatorExpand = new ArticulatorExpand(this, SwitchFAAsync, null, hackAsync: HackAsync) {
      ExtKeepWorld = true,
      ExtMovingObject = 0L,
      ExtFixedObject = 0L,
      ExtComputeCollisions = true,
      ExternalVisibilityHandling = true
    };
    // Unlike the settings expand, this one starts in preview mode with a desired opacity of 0,
    // while its visible opacity is still 1.
    ArticulatorExpand.InPreviewMode.Set(true);
    ArticulatorExpand.DesiredOpacity.Set(0f);
    ArticulatorExpand.VisibleDesiredOpacity.Set(1f);
    Expands.Add(ArticulatorExpand);
    VisibleExpands.UIAdd(ArticulatorExpand);

    // Recomputed from the Fitting module's license map, and true only while the actual license is
    // Undefined.
    NoArticulatorEnhancements = new UIPropertyS<bool>(UID(nameof(NoArticulatorEnhancements)),
      UIAutoCompute.Get(
        LicenseDataService.Instance.GetModuleLicenseMapNoWait(EAppMode.Fitting.ToString()),
        a => a.ActualLicense.Value == ELicense.Undefined));

    // True while the current and used bite openings differ. RefreshCmd gets it as part of its
    // condition argument.
    Property<bool> isBiteOpeningChanged = new(AutoCompute.Get(CurrentBiteOpening,
      UsedBiteOpening,
      (a, b) => a != b));

    RefreshCmd = new AsyncRelayCommand(RCCA("RefreshCmd"), new AsyncRelayCommand.CA(true, isBiteOpeningChanged), RefreshImplAsync);

    // The five attribute filters start at -1, which means no filter. The configuration filter
    // starts at 0, which Prefilter also treats as no filter.
    SelectedFamilyFilterIndex = new(UID(nameof(SelectedFamilyFilterIndex)),
      new(OnFamilyFilterIndexChangedAsync, null, -1));
    SelectedTeethShapeFilterIndex = new(UID(nameof(SelectedTeethShapeFilterIndex)),
      new(OnTeethShapeFilterIndexChangedAsync, null, -1));
    SelectedSizeFilterIndex = new(UID(nameof(SelectedSizeFilterIndex)),
      new(OnSizeFilterIndexChangedAsync, null, -1));
    SelectedArcWidthFilterIndex = new(UID(nameof(SelectedArcWidthFilterIndex)),
      new(OnArcWidthFilterIndexChangedAsync, null, -1));
    SelectedNumberFilterIndex = new(UID(nameof(SelectedNumberFilterIndex)),
      new(OnNumberFilterIndexChangedAsync, null, -1));
    SelectedConfigurationFilterIndex = new(UID(nameof(SelectedConfigurationFilterIndex)),
      new(OnConfigurationFilterIndexChangedAsync, null, 0));

    // Decoupling is offered only when neither antagonist condition is set and the brand flag is
    // on. If either jaw is an antagonist, it is off whatever the flag says.
    IsDecoupledTransformEnabled = new(UID(nameof(IsDecoupledTransformEnabled)),
      UIAutoCompute.Get(
        DataManager.Instance.GetConditionalProperty("antagonistupperjaw"),
        DataManager.Instance.GetConditionalProperty("antagonistlowerjaw"),
        (hasAntUJ, hasAntLJ) => !(hasAntUJ || hasAntLJ) && BrandConfig.GetBrandConfigBooleanValue("Feature_DecoupledTeethmasterTransformation")));

    // Defaults are coupled occlusion (UnlockOcclusion false) with both jaws accumulating (Both).
    // RestoreToolStateAsync falls back to the same pair.
    ToggleAccumulate = new(UID(nameof(ToggleAccumulate)),
      new(OnToggleAccumulateChangedAsync, null, EDecoupledTransformState.Both));
    ResetAccumulatedTransformationsCmd = new AsyncRelayCommand(RCCA("ResetAccumulatedTransformationsCmd"), null, ResetAccumulatedTransformsImplAsync);
    UnlockOcclusion = new(UID(nameof(UnlockOcclusion)),
      new(OnUnlockOcclusionChangedAsync, null, false));

    // The master toggle starts off and the per-jaw toggles start on, so no planes show until the
    // master toggle is enabled. After that, both jaws show.
    IsCorrectionPlanesDisplayEnabled = new AsyncUIPropertyS<bool>(UID(nameof(IsCorrectionPlanesDisplayEnabled)),
      new(OnCorrectionPlanesDisplayChangedAsync, null, false));

    IsUJCorrectionPlanesDisplayEnabled = new AsyncUIPropertyS<bool>(UID(nameof(IsUJCorrectionPlanesDisplayEnabled)),
      new(OnUJCorrectionPlanesDisplayChangedAsync, null, true));

    IsLJCorrectionPlanesDisplayEnabled = new AsyncUIPropertyS<bool>(UID(nameof(IsLJCorrectionPlanesDisplayEnabled)),
      new(OnLJCorrectionPlanesDisplayChangedAsync, null, true));

    AreOnlyCollidedCorrectionPlanesEnabled = new AsyncUIPropertyS<bool>(UID(nameof(AreOnlyCollidedCorrectionPlanesEnabled)),
      new(OnOnlyCollidedCorrectionPlanesChangedAsync, null, false));

    // Each jaw's planes are visible only when the master toggle and that jaw's toggle are both
    // true.
    AreUpperJawCorrectionPlanesVisible = new UIPropertyS<bool>(UID(nameof(AreUpperJawCorrectionPlanesVisible)),
      UIAutoCompute.Get(IsCorrectionPlanesDisplayEnabled,
                        IsUJCorrectionPlanesDisplayEnabled,
                        (a, b) => a && b));

    AreLowerJawCorrectionPlanesVisible = new UIPropertyS<bool>(UID(nameof(AreLowerJawCorrectionPlanesVisible)),
      UIAutoCompute.Get(IsCorrectionPlanesDisplayEnabled,
                        IsLJCorrectionPlanesDisplayEnabled,
                        (a, b) => a && b));

  }

  #endregion

  #region Commands

  #region Command BestPosition

  public IRelayCommand BestPositionCmd { get; }

  /// <summary>
  /// Searches the X/Y area allowed by the MoveX and MoveY ranges, with Z fixed at 0, using the
  /// finer of the two step sizes. For example, steps of 0.5 and 0.2 give a search step of 0.2. When
  /// the search fails, nothing is changed and no history item is added.
  /// </summary>
  private async Task BestPositionImplAsync() {
    using (new RegionByResource("MessageCalcTeethmasterPosition", false)) {
      float[] bBoxMin = [MoveX.Min, MoveY.Min, 0f];
      float[] bBoxMax = [MoveX.Max, MoveY.Max, 0f];
      float stepSize = Math.Min(MoveX.Step, MoveY.Step);

      Tools.BestFitInfo res =
        await Tools.GetBestFitPositionAsync(SelectedTeethmaster.Value, ComputeDeltaTransformation(), bBoxMin, bBoxMax, stepSize);

      if (res.Success) {
        // Only the X and Y translation of the result is kept. Z and all three rotations are set to
        // 0, so any earlier tilt or lift is dropped before the renderer update, the score and the
        // history entry.
        Vector3 translation = res.M.Translation;

        await MoveX.SetValueAsync(translation.X);
        await MoveY.SetValueAsync(translation.Y);
        await MoveZ.SetValueAsync(0f);
        await RotateX.SetValueAsync(0f);
        await RotateY.SetValueAsync(0f);
        await RotateZ.SetValueAsync(0f);
        await UpdateTeethmasterRendererAsync(true);
        CurrentScore.Set(res.Score);

        await AddHistoryItemAsync(HistoryBestFit);
      }
    }
  }

  #endregion

  #region Command RefreshCmd

  public IRelayCommand RefreshCmd { get; }

  private Task RefreshImplAsync() => RefreshOptionsAsync();

  #endregion

  #region Command ResetAccumulatedTransformationsCmd

  public IRelayCommand ResetAccumulatedTransformationsCmd { get; }

  /// <summary>
  /// Both transformation sets are reset before the transformation is unfrozen, so the unfrozen
  /// state starts from the reset values.
  /// </summary>
  private async Task ResetAccumulatedTransformsImplAsync() {
    ResetTransformations();
    ResetObjectsTransformations();
    await FreezeTransformationAsync(false);
  }

  #endregion


  #endregion

  protected override IBaseItemsLPL<Solbenor, Teethmaster> GetLibrary() => SolbenorLPL.Instance;

  /// <summary>
  /// Milling blanks are loaded for the configuration and model through Tools, with this view model
  /// passed along.
  /// </summary>
  protected override Task BlankMadness1Async(Solbenor config, TeethMasterModel model) => Tools.LoadMillingBlanksAsync(config, model, this);

  /// <summary>
  /// The false/true flag picks the lower or upper milling blank, so each blank follows its own
  /// jaw's matrix.
  /// </summary>
  protected override async Task TransformAdditionalObjectsAsync(Matrix4x4 lM, Matrix4x4 uM) {
    await Tools.TransformMillingBlankAsync(false, lM);
    await Tools.TransformMillingBlankAsync(true, uM);
  }

  /// <summary>
  /// Each list is rebuilt as a placeholder followed by the distinct values in ascending order. The
  /// lists are cleared and refilled, so a selected index may point at a different value afterwards.
  /// </summary>
  protected override void RefreshFilterList() {
    List<Tuple<string, bool>> items = [new Tuple<string, bool>(null, false)];
    foreach (string o in Models.Select(s => s.FamilyName.Value).Distinct().OrderBy(o => o))
      items.Add(new Tuple<string, bool>(o, true));
    FamilyFilters.Clear();
    FamilyFilters.UIAddRange(items);

    items = [new Tuple<string, bool>(null, false)];
    foreach (string o in Models.Select(s => s.TeethShape.Value).Distinct().OrderBy(o => o))
      items.Add(new Tuple<string, bool>(o, true));
    TeethShapeFilters.Clear();
    TeethShapeFilters.UIAddRange(items);

    items = [new Tuple<string, bool>(null, false)];
    foreach (string o in Models.Select(s => s.SizeU.Value).Distinct().OrderBy(o => o))
      items.Add(new Tuple<string, bool>(o, true));
    SizeFilters.Clear();
    SizeFilters.UIAddRange(items);

    items = [new Tuple<string, bool>(null, false)];
    foreach (string o in Models.Select(s => s.BowWidthU.Value).Distinct().OrderBy(o => o))
      items.Add(new Tuple<string, bool>(o, true));
    ArcWidthFilters.Clear();
    ArcWidthFilters.UIAddRange(items);

    items = [new Tuple<string, bool>(null, false)];
    // Tooth counts are sorted as integers before they are turned into strings. Counts 14, 8 and 12
    // become "8", "12", "14", whereas a string sort would give "12", "14", "8".
    foreach (int o in Models.Select(s => s.InformationUpperJaw.Teeth).Distinct().OrderBy(o => o))
      items.Add(new Tuple<string, bool>(o.ToString(), true));
    NumberFilters.Clear();
    NumberFilters.UIAddRange(items);
  }

  /// <summary>
  /// A placeholder selection of 0 is reset to -1 without waiting. This pass may still read 0, but
  /// the "&gt; 0" checks below treat 0 the same as -1.
  /// </summary>
  protected override List<TeethMasterModel> Prefilter() {
    if (SelectedFamilyFilterIndex.Value == 0) SelectedFamilyFilterIndex.SetAsync(-1).FireAndForget();
    if (SelectedTeethShapeFilterIndex.Value == 0) SelectedTeethShapeFilterIndex.SetAsync(-1).FireAndForget();
    if (SelectedSizeFilterIndex.Value == 0) SelectedSizeFilterIndex.SetAsync(-1).FireAndForget();
    if (SelectedArcWidthFilterIndex.Value == 0) SelectedArcWidthFilterIndex.SetAsync(-1).FireAndForget();
    if (SelectedNumberFilterIndex.Value == 0) SelectedNumberFilterIndex.SetAsync(-1).FireAndForget();

    // Filters are applied one after another, so a model must match every active filter. Strings
    // are compared ignoring case under the current culture. For example, with FamilyFilters [null,
    // "A", "B"] and index 2, only models whose family name equals "B" (any case) remain.
    List<TeethMasterModel> filteredModels = Models.ToList();
    if (SelectedFamilyFilterIndex.Value > 0)
      filteredModels = filteredModels.Where(o => string.Equals(o.FamilyName.Value, FamilyFilters[SelectedFamilyFilterIndex.Value].Item1, StringComparison.CurrentCultureIgnoreCase)).ToList();
    if (SelectedTeethShapeFilterIndex.Value > 0)
      filteredModels = filteredModels.Where(o => string.Equals(o.TeethShape.Value, TeethShapeFilters[SelectedTeethShapeFilterIndex.Value].Item1, StringComparison.CurrentCultureIgnoreCase)).ToList();
    if (SelectedSizeFilterIndex.Value > 0)
      filteredModels = filteredModels.Where(o => string.Equals(o.SizeU.Value, SizeFilters[SelectedSizeFilterIndex.Value].Item1, StringComparison.CurrentCultureIgnoreCase)).ToList();
    if (SelectedArcWidthFilterIndex.Value > 0)
      filteredModels = filteredModels.Where(o => string.Equals(o.BowWidthU.Value, ArcWidthFilters[SelectedArcWidthFilterIndex.Value].Item1, StringComparison.CurrentCultureIgnoreCase)).ToList();
    // The tooth count is compared as text against the list entry, which RefreshFilterList built
    // from the same integer's ToString.
    if (SelectedNumberFilterIndex.Value > 0)
      filteredModels = filteredModels.Where(o => string.Equals(o.InformationUpperJaw.Teeth.ToString(), NumberFilters[SelectedNumberFilterIndex.Value].Item1, StringComparison.CurrentCultureIgnoreCase)).ToList();

    // Index 1 keeps only models with configurable loads, and any higher index keeps models with
    // plain loads.
    if (SelectedConfigurationFilterIndex.Value > 0) {
      if (SelectedConfigurationFilterIndex.Value == 1)
        filteredModels = filteredModels.Where(o => o.HasConfigurableLoads.Value).ToList();
      else
        filteredModels = filteredModels.Where(o => o.HasLoads.Value).ToList();
    }

    return filteredModels;
  }

  protected override bool GetBoolean() => false;
  protected override bool CanCollide() => true;

  protected override void AugmentMessage(TeethMasterMessage lMsg,
                                         TeethMasterMessage uMsg,
                                         Tools.TeethmasterFitInfo info) {
    // Lower and upper messages get the same fit info, score and collider set.
    lMsg.FitInfo = uMsg.FitInfo = info.Info;
    lMsg.Score = uMsg.Score = info.Score;
    lMsg.ColliderObjects = uMsg.ColliderObjects = info.Colliders;
  }

  protected override void AugmentModel(TeethMasterModel tmm,
                                       Teethmaster u,
                                       Teethmaster l) {
    // A flag is set only when both the upper file name (from u) and the lower file name (from l)
    // are non-empty. A set with a load on one jaw only counts as having no loads.
    tmm.HasLoads.Set(!string.IsNullOrEmpty(u.UpperGingivaLoadFilename) && !string.IsNullOrEmpty(l.LowerGingivaLoadFilename));
    tmm.HasConfigurableLoads.Set(!string.IsNullOrEmpty(u.UpperConfigurableGingivaLoadFilename) && !string.IsNullOrEmpty(l.LowerConfigurableGingivaLoadFilename));
  }

  /// <summary>
  /// Makes the same no-argument colliding-object and extra-moving-object calls on both expands that
  /// SwitchFAAsync makes when neither expand has focus.
  /// </summary>
  protected override async Task OnResetAsync() {
    await ArticulatorSettingsExpand.SetCollidingObjectsAsync();
    await ArticulatorSettingsExpand.SetExtraMovingObjectsAsync();
    await ArticulatorExpand.SetCollidingObjectsAsync();
    await ArticulatorExpand.SetExtraMovingObjectsAsync();
  }

  protected override bool InExpand() => ArticulatorExpand.Focused.Value || ArticulatorSettingsExpand.Focused.Value;

  /// <summary>
  /// The fit is always computed against the current delta transformation, and the other arguments
  /// are passed on unchanged.
  /// </summary>
  protected override Task<Tools.TeethmasterFitInfo> FitOrEvaluateTeethmasterAsync(
    uint idUJ,
    uint idLJ,
    Matrix4x4? mLT = null,
    Matrix4x4? mUT = null,
    bool cancellable = false) => Tools.FitOrEvaluateTeethmasterAsync(ComputeDeltaTransformation(), idUJ, idLJ, mLT, mUT, cancellable, 5f);

  /// <summary>
  /// Runs only after the base execution succeeds. If the stored occlusion-collision key differs
  /// from the selected key (ignoring case), all stored occlusion-collision maps and matrices are
  /// cleared. When both keys are null, string.Equals returns true and nothing is cleared.
  /// </summary>
  protected override async Task<bool> ExecuteAsync(TeethMasterModel teethmaster, Matrix4x4 allM) {
    bool status = await base.ExecuteAsync(teethmaster, allM);
    if (status) {
      BalticCore core = BalticCore.Instance;
      if (!string.Equals(core.OcclusionCollisionTeethmaster.Value, SelectedTeethmaster.Value?.Key, StringComparison.OrdinalIgnoreCase)) {
        core.OcclusionCollisionRemoved.Set(false);
        core.OcclusionCollisionLowerMap.Set(null);
        core.OcclusionCollisionLowerMatrix.Set(null);
        core.OcclusionCollisionUpperMap.Set(null);
        core.OcclusionCollisionUpperMatrix.Set(null);
        core.OcclusionCollisionTeethmaster.Set(null);
      }
      // The chosen set's upper and lower sizes and tooth shape are written to BalticCore, whether
      // or not the collision data was cleared.
      core.SolbeNorizeU.Set(teethmaster.SizeU.Value);
      core.SolbeNorizeL.Set(teethmaster.SizeL.Value);
      core.SolbeNorhape.Set(teethmaster.TeethShape.Value);
    }
    return status;
  }

  /// <summary>
  /// These class overrides are removed before the base initialization runs, so the base starts
  /// without them.
  /// </summary>
  protected override async Task InitializeAsync() {
    ClassOverrides classOverrides = ClassOverrides.Instance;
    classOverrides.RemoveOverride("solbeNorelectUpperJaw");
    classOverrides.RemoveOverride("solbeNorelectLowerJaw");
    classOverrides.RemoveOverride("Upper_SelectedTeethMaster_UMesh");
    classOverrides.RemoveOverride("Lower_SelectedTeethMaster_UMesh");
    classOverrides.RemoveOverride("Upper_GumAndBase_UMesh");
    classOverrides.RemoveOverride("Lower_GumAndBase_UMesh");
    classOverrides.RemoveOverride("Upper_Teeth_UMesh");
    classOverrides.RemoveOverride("Lower_Teeth_UMesh");
    await base.InitializeAsync();
  }

  /// <summary>
  /// Showing the view registers the D3DApp callback and the TransformLowerJawRenderers change
  /// handler, and hiding it removes both. Each show must be paired with a hide, or the handler
  /// stays registered.
  /// </summary>
  public override async Task OnVisibilityChanged(bool show) {
    if (show) {
      D3DApp.SetOcclusionCollisionTeethmaster = () => BalticCore.Instance.OcclusionCollisionTeethmaster.Set(SelectedTeethmaster.Value?.Key);
      App.Current.MainViewModel.VisibilityTab.OnChange.Add(TransformLowerJawRenderers);
    }
    else {
      D3DApp.SetOcclusionCollisionTeethmaster = null;
      App.Current.MainViewModel.VisibilityTab.OnChange.Remove(TransformLowerJawRenderers);
    }

    await base.OnVisibilityChanged(show);
    // After the base call, all four expand renderer slots are cleared on both show and hide.
    // SwitchFAAsync's local HackAsync fills them again when an expand gains focus.
    ArticulatorSettingsExpand.UpperRenderer.Set(null);
    ArticulatorSettingsExpand.LowerRenderer.Set(null);
    ArticulatorExpand.UpperRenderer.Set(null);
    ArticulatorExpand.LowerRenderer.Set(null);
  }

  #region Toolstate related

  public const string TagDecoupledTransformState = "json_decoupledtransformstate";

  /// <summary>
  /// The accumulate state is saved only while occlusion is unlocked. Otherwise Undefined is stored,
  /// and RestoreToolStateAsync reads that back as locked.
  /// </summary>
  protected override void CollectOptionalParameters(Dictionary<string, object> parameters) {
    base.CollectOptionalParameters(parameters);
    EDecoupledTransformState dtState = UnlockOcclusion.Value ? ToggleAccumulate.Value : EDecoupledTransformState.Undefined;
    parameters.AddOrReplaceNoCase(TagDecoupledTransformState, dtState);
  }

  /// <summary>
  /// A missing or Undefined value restores the locked default (false, Both). Any other value
  /// unlocks occlusion and restores that state. Both happen before the base restore.
  /// </summary>
  protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e) {
    e.ParseSafely<EDecoupledTransformState>(TagDecoupledTransformState, out EDecoupledTransformState? decoupledState);
    if (decoupledState.Equals(null) || decoupledState.Value == EDecoupledTransformState.Undefined) {
      await UnlockOcclusion.SetAsync(false);
      await ToggleAccumulate.SetAsync(EDecoupledTransformState.Both);
    } else {
      await UnlockOcclusion.SetAsync(true);
      await ToggleAccumulate.SetAsync(decoupledState.Value);
    }

    await base.RestoreToolStateAsync(e);
  }

  #endregion

  /// <summary>
  /// A missing selection passes validation. Otherwise the check looks at collisions with the
  /// Base3/Base4 slot objects and at whether each jaw's base sticks out of its milling blank. Each
  /// problem found asks for confirmation, and declining either dialog returns false.
  /// </summary>
  protected override async Task<bool> ValidateAsync() {
    TeethMasterModel tMaster = SelectedTeethmaster.Value;
    if (tMaster == null) return true;

    Matrix4x4 m = ComputeTransformation();
    async Task<bool> IsBaseIntersection() {
      var colObjs = (await ComputeFittingScoreAndColliders(SelectedTeethmaster.Value, false)).Colliders;
      // The selected set's current colliders are compared with the objects in the Base3 and Base4
      // slots. Any shared object counts as a base intersection.
      var bases = ConvertInputSlot((int)ESlot.Base3, ETernary.Base).Union(ConvertInputSlot((int)ESlot.Base4, ETernary.Base));

      return colObjs.Intersect(bases).Any();
    }
    bool isBaseIntersection = await IsBaseIntersection();

    (Matrix4x4 lM, Matrix4x4 uM) = GetLowerUpperMatrices(m);

    // Places each milling blank under its own jaw's transform lM/uM. The returned matrices are
    // the transforms just applied, kept so the move can be undone below.
    Matrix4x4 backupTransformLower = await Tools.TransformMillingBlankAsync(false, lM);
    Matrix4x4 backupTransformUpper = await Tools.TransformMillingBlankAsync(true, uM);

    // Each jaw's base mesh is tested against that jaw's milling blank while the blanks sit at the
    // candidate placement.
    bool upperIntersection = await Tools.DoMeshesIntersect(eDentalObject.Upper_Base_UMesh, eDentalObject.Upper_MillingBlank_UMesh);
    bool lowerIntersection = await Tools.DoMeshesIntersect(eDentalObject.Lower_Base_UMesh, eDentalObject.Lower_MillingBlank_UMesh);

    // A set with neither plain nor configurable loads has its blank results ignored, so only the
    // base-collision warning can appear.
    if (!tMaster.HasLoads.Value && !tMaster.HasConfigurableLoads.Value) {
      (upperIntersection, lowerIntersection) = (false, false);
    }

    // The undo runs before any dialog, so every return path below leaves the blanks where they
    // were before the check.
    await Tools.TransformMillingBlankAsync(false, m, backupTransformLower.InvertM());
    await Tools.TransformMillingBlankAsync(true, m, backupTransformUpper.InvertM());

    if (isBaseIntersection && !await MainViewModel.ConfirmationDialog(Resources.GetString("WarningBaseTeethmasterIntersectTitle"),
                                                                        Resources.GetString("WarningBaseTeethmasterIntersect"),
                                                                        new DialogID(1)))
      return false;

    if ((upperIntersection || lowerIntersection) && !await MainViewModel.ConfirmationDialog(Resources.GetString("WarningBaseTeethmasterIntersectTitle"),
                                                                                             Resources.GetString("WarningBaseOutsideBlankWarning"),
                                                                                             new DialogID(2)))
      return false;

    return true;
  }


  /// <summary>
  /// Copies size and bow width from each jaw's own information block: upper from u, lower from l.
  /// </summary>
  protected override void Augment(TeethMasterModel tmm,
                                  Teethmaster u,
                                  Teethmaster l,
                                  string id) {
    tmm.SizeU.Set(u.InformationUpperJaw.Size);
    tmm.BowWidthU.Set(u.InformationUpperJaw.BowWide);
    tmm.SizeL.Set(l.InformationLowerJaw.Size);
    tmm.BowWidthL.Set(l.InformationLowerJaw.BowWide);
  }

  /// <summary>
  /// Only the tooth count is carried over into the tooth-set information for each jaw.
  /// </summary>
  protected override ToothSetInformation ConvertU(Teethmaster cvt) => new() { Teeth = cvt.InformationUpperJaw.Teeth };

  protected override ToothSetInformation ConvertL(Teethmaster cvt) => new() { Teeth = cvt.InformationLowerJaw.Teeth };

  public override bool NeedsThemeUpdates => true;

  protected override bool CanSplit() => true;

  public readonly AsyncUIPropertyS<bool> IsCollisionVisible;

  public readonly UIPropertyS<bool> NoArticulatorEnhancements;

  public readonly AsyncUIPropertyS<EDecoupledTransformState> ToggleAccumulate;
  public readonly AsyncUIPropertyS<bool> UnlockOcclusion;

  public readonly UIPropertyS<bool> IsDecoupledTransformEnabled;

  public readonly AsyncUIPropertyS<bool> IsCorrectionPlanesDisplayEnabled;

  public readonly AsyncUIPropertyS<bool> IsUJCorrectionPlanesDisplayEnabled;

  public readonly AsyncUIPropertyS<bool> IsLJCorrectionPlanesDisplayEnabled;

  public readonly AsyncUIPropertyS<bool> AreOnlyCollidedCorrectionPlanesEnabled;

  public readonly UIPropertyS<bool> AreUpperJawCorrectionPlanesVisible;

  public readonly UIPropertyS<bool> AreLowerJawCorrectionPlanesVisible;

  /// <summary>
  /// A null input gives an empty set. With neither jaw visible, all correction planes are removed
  /// from the input. Otherwise the start set is the input alone (only-collided mode) or the input
  /// plus every plane. Example: with only the upper jaw visible, the start set is then filtered by
  /// IsUpper, so lower items in the input are dropped as well.
  /// </summary>
  protected override HashSet<eDentalObject> GetCorrectionPlanes(ICollection<eDentalObject> cs) {
    if (cs == null) return [];

    bool upperCPVisible = AreUpperJawCorrectionPlanesVisible.Value;
    bool lowerCPVisible = AreLowerJawCorrectionPlanesVisible.Value;
    bool hasOnlyCollided = AreOnlyCollidedCorrectionPlanesEnabled.Value;

    if (!upperCPVisible && !lowerCPVisible)
      return [.. cs.Except(GetAllCorrectionPlanes())];

    var planes = hasOnlyCollided ? cs : cs.Union(GetAllCorrectionPlanes());
    if (upperCPVisible && lowerCPVisible)
      return [.. planes];

    if (upperCPVisible) {
      planes = planes.Where(x => x.IsUpper());
    } else if (lowerCPVisible) {
      planes = planes.Where(x => x.IsLower());
    }

    return [.. planes];
  }

  public readonly ArticulatorExpand ArticulatorExpand;

  public readonly ArticulatorSettingsExpand ArticulatorSettingsExpand;

  /// <summary>
  /// The tooth-set renderers are used for both jaws, except that an antagonist jaw uses the
  /// renderer of its input slot instead (Base2 for upper, Base1 for lower). Both renderers have
  /// their extra states, lookup texture and style reset before any branch runs.
  /// </summary>
  private async Task SwitchFAAsync() {
    eToolObject uDst = eToolObject.ArticulationTeethmasterUpper;
    eToolObject lDst = eToolObject.ArticulationTeethmasterLower;

    (RendererBase lR, RendererBase uR) = GetTeethmasterRenderers();

    bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
    bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");

    eDentalObject uDent = GetInputSlotItem((int)ESlot.Base2);
    eDentalObject lDent = GetInputSlotItem((int)ESlot.Base1);

    var target = App.Current.D3DMain;
    if (isLowerJawAntagonist)
      lR = target.GetRenderer<RendererBase>(lDent);
    if (isUpperJawAntagonist)
      uR = target.GetRenderer<RendererBase>(uDent);

    #region Style Reset
    await lR.ResetAdditionalStatesAsync();
    await uR.ResetAdditionalStatesAsync();
    lR.LookupTextureID = default;
    uR.LookupTextureID = default;
    await lR.RefreshToStyle(Style.ResetGraphics, true);
    await uR.RefreshToStyle(Style.ResetGraphics, true);
    #endregion Style Reset

    // Focus decides the branch. If the settings expand has focus, it becomes opaque and the
    // articulator expand is hidden. If the articulator expand has focus, both stay at opacity 0.
    // With no focus, the collision renderers are restyled, both expands are reset, and each
    // renderer gets its articulation tool object, or NULL if its jaw is an antagonist.
    if (ArticulatorSettingsExpand.Focused.Value) {
      await ArticulatorExpand.SetOpacityAsync(0f);
      await ArticulatorSettingsExpand.SetOpacityAsync(1f);

      await HackAsync(ArticulatorSettingsExpand);
    }
    else if (ArticulatorExpand.Focused.Value) {
      await ArticulatorSettingsExpand.SetOpacityAsync(0f);
      await ArticulatorExpand.SetOpacityAsync(0f);

      await HackAsync(ArticulatorExpand);
    }
    else {
      foreach (eDentalObject d in LastCollisions) {
        RendererBase r = target.GetRenderer<RendererBase>(d);
        if (r != null) await r.RefreshToStyle();
      }

      await ArticulatorSettingsExpand.SetOpacityAsync(0f);
      await ArticulatorExpand.SetOpacityAsync(0f);

      await ArticulatorSettingsExpand.SetCollidingObjectsAsync();
      await ArticulatorSettingsExpand.SetExtraMovingObjectsAsync();
      await ArticulatorExpand.SetCollidingObjectsAsync();
      await ArticulatorExpand.SetExtraMovingObjectsAsync();

      if (isLowerJawAntagonist)
        lR.CurrentToolObject = eToolObject.NULL;
      else
        lR.CurrentToolObject = lDst;

      if (isUpperJawAntagonist)
        uR.CurrentToolObject = eToolObject.NULL;
      else
        uR.CurrentToolObject = uDst;

      await lR.RefreshToStyle(new());
      await uR.RefreshToStyle(new());

      await UpdateTeethmasterRendererAsync(true, true);
    }

    // Hides the last collision objects and switches both renderers to the Articulator tool object.
    // It then registers those renderers as the expand's colliding pair and adds the renderers of
    // slots 0, 2, 4 and 7 as extra moving objects, with slot 0 left out when the lower jaw is an
    // antagonist. Finally it fills the expand's renderer slots and previews occlusion-collision
    // removal.
    async Task HackAsync(ArticulatorExpand ae) {
      foreach (eDentalObject d in LastCollisions) {
        RendererBase r = target.GetRenderer<RendererBase>(d);
        if (r != null) await r.RefreshToStyle(Style.Invisible, true);
      }

      lR.CurrentToolObject = eToolObject.Articulator;
      uR.CurrentToolObject = eToolObject.Articulator;

      await lR.RefreshToStyle(new());
      await uR.RefreshToStyle(new());

      await ae.SetCollidingObjectsAsync([lR], [uR]);

      List<eDentalObject> extraObjects = [];
      if (!isLowerJawAntagonist)
        extraObjects.AddRange(ConvertInputSlot(0, ETernary.Base));
      extraObjects.AddRange(ConvertInputSlot(2, ETernary.Base));
      extraObjects.AddRange(ConvertInputSlot(4, ETernary.Base));
      extraObjects.AddRange(ConvertInputSlot(7, ETernary.Base));
      RendererBase[] extraRenderers = extraObjects.Select(d => target.GetRenderer<RendererBase>(d)).ToArray();
      await ae.SetExtraMovingObjectsAsync(extraRenderers);

      ae.UpperRenderer.Set(!isUpperJawAntagonist
        ? target.GetRenderer<RendererBase>(eToolObject.ArticulationTeethmasterUpper)
        : target.GetRenderer<RendererBase>(GetInputSlotItem((int)ESlot.Base2)));
      ae.LowerRenderer.Set(!isLowerJawAntagonist
        ? target.GetRenderer<RendererBase>(eToolObject.ArticulationTeethmasterLower)
        : target.GetRenderer<RendererBase>(GetInputSlotItem((int)ESlot.Base1)));

      await ae.PreviewOcclusionCollisionRemovalAsync();
    }
  }

  /// <summary>
  /// Returns early unless both expands have focus. When it does go on, each renderer's style is
  /// refreshed with a flag that is true only if that jaw is not an antagonist.
  /// </summary>
  private async Task HackAsync() {
    var (lR, uR) = GetTeethmasterRenderers();
    if (!ArticulatorSettingsExpand.Focused.Value || !ArticulatorExpand.Focused.Value) {
      return;
    }

    bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
    bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");

    await lR.RefreshToStyle(new(!isLowerJawAntagonist));
    await uR.RefreshToStyle(new(!isUpperJawAntagonist));
  }

  /// <summary>
  /// Colliders are reset whenever either jaw's planes are visible. New messages are built for the
  /// current selection, and the collider update uses the lower message's colliders. Both renderers
  /// are then updated together, and a missing renderer yields a null task through ?..
  /// </summary>
  public async Task ShowCorrectionPlanes() {
    bool resetCollidersVisibility = AreUpperJawCorrectionPlanesVisible.Value || AreLowerJawCorrectionPlanesVisible.Value;

    var (lMsg, uMsg) = GetNewMessages(resetCollidersVisibility);
    var selectedTeethmaster = SelectedTeethmaster.Value;

    await AugmentMessagesAsync(lMsg, uMsg, selectedTeethmaster, false);

    eDentalObject[] millingBlanks = MillingBlanks();
    await UpdateCollidersAsync(lMsg.ColliderObjects);

    var (lowerJawRenderer, upperJawRenderer) = GetTeethmasterRenderers();

    await Dental.Utils.Extensions.WhenAllNonNull(new[] {
      upperJawRenderer?.SetTeethmasterAsync(uMsg, millingBlanks),
      lowerJawRenderer?.SetTeethmasterAsync(lMsg, millingBlanks) });
  }

  /// <summary>
  /// The six filter handlers ignore their arguments and re-run the result filtering, which reads
  /// the current indices through Prefilter.
  /// </summary>
  private Task OnFamilyFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();
  private Task OnTeethShapeFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();
  private Task OnSizeFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();
  private Task OnArcWidthFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();
  private Task OnNumberFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();
  private Task OnConfigurationFilterIndexChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<int> self) => FilterTeethmasterResultAsync();

  /// <summary>
  /// The base reactivation runs first, then SwitchFAAsync applies renderer styling that matches the
  /// current expand focus.
  /// </summary>
  public async override Task OnReactivatingAfterSettingsAsync() {
    await base.OnReactivatingAfterSettingsAsync();
    await SwitchFAAsync();
  }

  /// <summary>
  /// A change made by the user, not by code, first unfreezes the transformation. The enum's default
  /// value turns on accumulation for both jaws. Lower turns it on for the lower jaw only, and Upper
  /// for the upper jaw only.
  /// </summary>
  private async Task OnToggleAccumulateChangedAsync(bool enforce, bool fromCode, AsyncUIPropertyBase<EDecoupledTransformState> self) {
    if (!fromCode) {
      await FreezeTransformationAsync(false);
    }

    await AccumulateLower.SetAsync(self.Value == default || self.Value == EDecoupledTransformState.Lower);
    await AccumulateUpper.SetAsync(self.Value == default || self.Value == EDecoupledTransformState.Upper);
  }

  /// <summary>
  /// Only a user relock acts. It copies the upper transform onto the lower, for both the
  /// transformation and the object transformations, then sets accumulation back to Both. Unlocking,
  /// and any change from code, does nothing here.
  /// </summary>
  private async Task OnUnlockOcclusionChangedAsync(bool enforce, bool fromCode, AsyncUIPropertyBase<bool> self) {
    if (!self.Value && !fromCode) {
      SetLowerTransformationEqualToUpper();
      SetLowerObjectTransformationEqualToUpper();
      await ToggleAccumulate.SetAsync(EDecoupledTransformState.Both);
    }
  }

  /// <summary>
  /// Each of the four correction-plane toggles re-sends the planes, so the derived per-jaw
  /// visibility is read again after every change.
  /// </summary>
  private Task OnCorrectionPlanesDisplayChangedAsync(bool a, AsyncUIPropertyBase<bool> b) => ShowCorrectionPlanes();
  private Task OnUJCorrectionPlanesDisplayChangedAsync(bool a, AsyncUIPropertyBase<bool> b) => ShowCorrectionPlanes();
  private Task OnLJCorrectionPlanesDisplayChangedAsync(bool a, AsyncUIPropertyBase<bool> b) => ShowCorrectionPlanes();
  private Task OnOnlyCollidedCorrectionPlanesChangedAsync(bool a, AsyncUIPropertyBase<bool> b) => ShowCorrectionPlanes();
}
