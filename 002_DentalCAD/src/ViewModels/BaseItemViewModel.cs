/*
 * Drives a jaw-model placement step for both jaws. It builds a ranked list of candidate
 * upper/lower pairs from a library and shows the selected pair through two tool renderers. On
 * final freeze it loads the pair's base meshes and transforms them into place. InitializeAsync,
 * RefreshOptionsAsync and RestoreToolStateAsync all go through ModelAsync to fill Models, copy it
 * into Solbenor and pick a selection; that selection's change handler runs
 * SetSelectedTeethmasterAsync to load the handle meshes. Each jaw's position comes either from the
 * inherited move/rotate parameters combined with accumulated matrices (indirect mode) or from the
 * tool renderers' own world matrices (direct mode). Virtual hooks let derived classes supply
 * scoring, collisions and filtering; the defaults rate every pair suitable with score 100.
 */
using Core3D_WinRT;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Pages;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Managing;
using Dental.VisLib.Messages;
using Dental.VisLib.Models;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Vector3 = System.Numerics.Vector3;

namespace Dental.CAD.ViewModels;

using Tools = Dental.VisLib.Core.Tools;
using CadTools = Dental.CAD.Tools.Tools;
using TeethmasterFitInfo = Dental.CAD.Tools.Tools.TeethmasterFitInfo;

public abstract partial class BaseItemViewModel<TItems, TItem> : MeshOrientationVMBase, IBaseItemViewModel
    where TItems : BaseItems<TItem>
    where TItem : BaseItem
{
    /// <summary>
    /// Supplies the library instance. Callers go through GetLibraryAsync so that the library is
    /// loaded before its items or config are read.
    /// </summary>
    protected abstract IBaseItemsLPL<TItems, TItem> GetLibrary();

    #region Declarations

    #region Handles
    /// <summary>
    /// State-machine handles that receive the selected pair's upper and lower jaw meshes.
    /// SetSelectedTeethmasterAsync and ExecuteAsync write to them; OnVisibilityChanged destroys
    /// both on show.
    /// </summary>
    public const eDentalObject HandleU = eDentalObject.Upper_Base_UMesh;
    public const eDentalObject HandleL = eDentalObject.Lower_Base_UMesh;
    #endregion

    #region JSON Tags
    /// <summary>
    /// Keys written by CollectOptionalParameters and read back by RestoreToolStateAsync, so the two
    /// must stay in step.
    /// </summary>
    public const string TagTeethmasterKey = "teethmasterkey";
    public const string TagDirectManipulation = "directmanipulation";
    public const string TagUpperMatrix = "json_uppermatrix";
    public const string TagLowerMatrix = "json_lowermatrix";
    public const string TagAccumulatedUpperMatrix = "json_accumulateduppermatrix";
    public const string TagAccumulatedLowerMatrix = "json_accumulatedlowermatrix";
    #endregion

    #region History ItemTexts
    public const string HistoryBestFit = "HistoryItem_BestFit";
    #endregion

    /// <summary>
    /// Runtime version of the library at the last ModelAsync. OnReactivatingAfterSettingsAsync
    /// compares against it and rebuilds the options only when the library reports a different one.
    /// </summary>
    private int _libRuntimeVersion;

    public readonly AsyncUIPropertyS<bool> DirectInteractionMode;
    public readonly UIPropertyS<bool> IndirectInteractionMode;
    public readonly UIPropertyS<bool> HasUpperObjects;
    public readonly UIPropertyS<bool> HasLowerObjects;
    public readonly UIPropertyS<bool> CanAccumulateLower;
    public readonly UIPropertyS<bool> CanAccumulateUpper;
    public readonly AsyncUIPropertyS<bool> AccumulateLower;
    public readonly AsyncUIPropertyS<bool> AccumulateUpper;
    public readonly Property<bool> HasSolbeNoret;
    /// <summary>
    /// Current pair. It is indexed on Solbenor by Key, and a change runs
    /// SetSelectedTeethmasterAsync with history writing requested.
    /// </summary>
    public readonly AsyncUIPropertyC<TeethMasterModel?> SelectedTeethmaster;
    public readonly UIPropertyS<float> CurrentScore;
    public readonly UIPropertyC<string> CurrentScoreText;
    /// <summary>
    /// Not readonly and not assigned in this class, unlike the other properties.
    /// </summary>
    public AsyncUIPropertyS<ECorrectionPlanesMode> CorrectionPlanes;
    #endregion

    #region Create
    protected BaseItemViewModel()
        : this(CtorArgs.Default)
    {
    }

    /// <summary>
    /// Wires the UI properties into a dependency chain. The scores feed the score text, input-slot
    /// contents feed HasUpperObjects/HasLowerObjects, and those combined with the interaction mode
    /// give the CanAccumulate flags. Two readiness conditions are also registered on the step.
    /// </summary>
    protected BaseItemViewModel(CtorArgs args)
        : base(args)
    {
        /*  Init Properties */

        CurrentScore = new UIPropertyS<float>(UID(nameof(CurrentScore)));
        // Two decimals with a unit suffix; for example, a score of 1.234 shows as "1.23 mm".
        CurrentScoreText = new UIPropertyC<string>(UID(nameof(CurrentScoreText)), UIAutoCompute.Get(CurrentScore, s => $"{s:0.00} mm"));
        // A jaw counts as present when any input-slot item is a mesh on that side.
        // OnVisibilityChanged forces a recompute on show, because slot contents can change while
        // the step is hidden.
        HasUpperObjects = new(UID(nameof(HasUpperObjects)), UIAutoCompute.Get(()
            => GetAllInputSlotItems().Any(o => o.IsMesh() && o.IsUpper())));
        HasLowerObjects = new(UID(nameof(HasLowerObjects)), UIAutoCompute.Get(()
            => GetAllInputSlotItems().Any(o => o.IsMesh() && o.IsLower())));

        // Only a change that did not come from code moves positions between modes first. Every
        // change then reloads the selected pair and writes history, so the renderers pick up the
        // new interactivity and constraints.
        DirectInteractionMode = new AsyncUIPropertyS<bool>(UID(nameof(DirectInteractionMode)), new AsyncUIPropertyCA<bool>(async (enforce, fromCode, self) =>
        {
            if (!fromCode)
            {
                await SwitchDirectionInteractionModeAsync();
            }
            await SetSelectedTeethmasterAsync(true);
        }));
        // The inverse of DirectInteractionMode. It gates the accumulate toggles, so accumulation
        // is offered only in indirect mode and only for a jaw that has meshes.
        IndirectInteractionMode = new(UID(nameof(IndirectInteractionMode)), UIAutoCompute.Get(DirectInteractionMode, dim => !dim));
        CanAccumulateUpper = new UIPropertyS<bool>(UID(nameof(CanAccumulateUpper)), UIAutoCompute.Get(HasUpperObjects, IndirectInteractionMode, (has, ind) => has && ind));
        CanAccumulateLower = new UIPropertyS<bool>(UID(nameof(CanAccumulateLower)), UIAutoCompute.Get(HasLowerObjects, IndirectInteractionMode, (has, ind) => has && ind));
        // Toggling accumulation changes which matrices GetLowerUpperMatrices combines, so the view
        // is refreshed.
        AccumulateUpper = new AsyncUIPropertyS<bool>(UID(nameof(AccumulateUpper)), new AsyncUIPropertyCA<bool>(
            async (enforce, code, self) => await RefreshViewAsync(),
            validator: null, true));
        AccumulateLower = new AsyncUIPropertyS<bool>(UID(nameof(AccumulateLower)), new AsyncUIPropertyCA<bool>(
            async (enforce, code, self) => await RefreshViewAsync(),
            validator: null, true));

        SelectedTeethmaster = new AsyncUIPropertyC<TeethMasterModel?>(
            UID(nameof(SelectedTeethmaster)), new AsyncUIPropertyCA<TeethMasterModel?>(
            async (enforce, self) => await SetSelectedTeethmasterAsync(true),
            validator: null, null, null, false,
            new IndexedOn<TeethMasterModel, string>(() => Solbenor, o => o.Key)));
        // The step cannot proceed until a pair is selected.
        HasSolbeNoret = new(AutoCompute.Get(SelectedTeethmaster, a => a != null));
        AddCondition(HasSolbeNoret);
        ManageLPLsCmd = new RelayCommand(RCCA(nameof(ManageLPLsCmd)), null, ManageLPLsImpl);
        Property<bool> antagonistUpperJaw = DataManager.Instance.GetConditionalProperty("antagonistupperjaw");
        Property<bool> antagonistLowerJaw = DataManager.Instance.GetConditionalProperty("antagonistlowerjaw");
        Property<bool> hasUpperSM = StateMachine.Instance.GetExistenceProperty(HandleU);
        Property<bool> hasLowerSM = StateMachine.Instance.GetExistenceProperty(HandleL);
        // Ready when each jaw is either flagged as antagonist or already has its base handle in
        // the state machine. For example, an antagonist upper jaw plus an existing lower handle
        // gives (false || true) && (true || false), which is true.
        Property<bool> conditionsReadyProp = new(AutoCompute.Get(antagonistLowerJaw, hasLowerSM, antagonistUpperJaw,
                hasUpperSM, (a, b, c, d) => (a || b) && (c || d)));
        AddCondition(conditionsReadyProp);
        // WithBiteOpening is overridden to true below, so the attach always runs. The
        // null-forgiving operator rests on the base class creating ActualBiteOpening in that case.
        if (WithBiteOpening)
        {
            ActualBiteOpening!.AttachToProperty(CurrentBiteOpening);
        }
    }

    public IRelayCommand ManageLPLsCmd { get; }

    /// <summary>
    /// Opens the settings page, then its local cache sub-page, in that order, since the sub-page is
    /// reached through the settings page.
    /// </summary>
    private void ManageLPLsImpl()
    {
        AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
        Dental.Utils.Pages.SettingsPage.NavigateTo<SettingsLocalCachePage>();
    }

    #endregion

    #region Helper Functions
    /// <summary>
    /// Transforms baked in by non-final freezes in indirect mode. GetLowerUpperMatrices applies
    /// each one before the current parameter transform. They are reset to identity on visibility
    /// changes and on ResetObjectsTransformations.
    /// </summary>
    private Matrix4x4 _accumulatedLower = Matrix4x4.Identity;
    private Matrix4x4 _accumulatedUpper = Matrix4x4.Identity;
    /// <summary>
    /// Stop planes made by GenerateStopPlaneAsync. They are kept here so that hiding the step can
    /// dispose every one of them.
    /// </summary>
    private readonly HashSet<RectanglePlaneRenderer> _planes = new();
    /// <summary>
    /// Objects whose Colliding style should be on. UpdateCollidersAsync refills it, and
    /// GetRefinedStyle reads it.
    /// </summary>
    protected readonly HashSet<eDentalObject> LastCollisions = new();
    /// <summary>
    /// The list exposed to the UI and used as the selection index. Models holds the full ranked set
    /// it is filled from.
    /// </summary>
    public readonly ObservableCollection<TeethMasterModel> Solbenor = new();
    protected readonly ObservableCollection<TeethMasterModel> Models = new();

    /// <summary>
    /// Bite opening used by the last ModelAsync, snapped to 0 when within 0.001 of zero.
    /// RestoreToolStateAsync rebuilds the models only when the current value differs from it by at
    /// least 0.001.
    /// </summary>
    private float _usedBiteOpening = float.MaxValue;


    protected readonly Property<float> CurrentBiteOpening = new();
    protected readonly Property<float> UsedBiteOpening = new();

    /// <summary>
    /// Union removes duplicates when two slots map to the same object.
    /// </summary>
    private eDentalObject[] Bases() => ConvertInputSlot(2)
        .Union(ConvertInputSlot(3)).ToArray();

    /// <summary>
    /// The two fixed blank objects are always included, even if neither slot lists them. This keeps
    /// them out of the lower-jaw transforms.
    /// </summary>
    protected eDentalObject[] MillingBlanks() => ConvertInputSlot(4)
        .Union(ConvertInputSlot(5))
        .Union(new[] { eDentalObject.Lower_MillingBlank_UMesh, eDentalObject.Upper_MillingBlank_UMesh }).ToArray();

    private eDentalObject[] Colliders() => ConvertInputSlot(6)
        .Union(ConvertInputSlot(10))
        .Union(ConvertInputSlot(11)).ToArray();

    protected async Task<IBaseItemsLPL<TItems, TItem>> GetLibraryAsync()
    {
        IBaseItemsLPL<TItems, TItem> lib = GetLibrary();
        await lib.LoadOnceAsync();
        return lib;
    }

    /// <summary>
    /// Default fills all four size and bow-width fields with the key. ModelAsync then tries to
    /// resolve each one as a resource string.
    /// </summary>
    protected virtual void Augment(TeethMasterModel tmm, TItem u, TItem l, string id)
    {
        tmm.SizeU.Set(id);
        tmm.BowWidthU.Set(id);
        tmm.SizeL.Set(id);
        tmm.BowWidthL.Set(id);
    }

    protected virtual ToothSetInformation ConvertU(TItem cvt) => new() { Teeth = 0 };

    protected virtual ToothSetInformation ConvertL(TItem cvt) => new() { Teeth = 0 };

    /// <summary>
    /// Scores every candidate pair at the library's native position, turns each into a model sorted
    /// by descending fitting score, and replaces Models. Each library item forms a pair with
    /// itself; Union appends the config's extra combinations and drops exact duplicate tuples.
    /// </summary>
    private async Task ModelAsync(IBaseItemsLPL<BaseItems<TItem>, TItem> lib)
    {
        _libRuntimeVersion = lib.GetRuntimeVersion();
        List<TItem> items = await lib.Items.FromUIAsync();
        var combinations = items.Select(i => (Key: i.DisplayName, Family: i.FamilyName, Teeth: i.TeethShape, Up: i, Lo: i)).
            Union(lib.Config.Enumerate()).ToArray();
        List<TeethMasterModel> models = new();
        // A missing bite opening is stored as float.MaxValue. An opening such as 0.0004 is snapped
        // to 0, so tiny drifts do not force rebuilds later.
        float actualBiteOpening = ActualBiteOpening?.Value ?? float.MaxValue;
        if (Math.Abs(actualBiteOpening) < 0.001)
            actualBiteOpening = 0;
        _usedBiteOpening = actualBiteOpening;
        using (ProgressRegion region = new(combinations.Length))
        {
            string? settingsSelection = SettingsManager.Instance.SolbeNorelection;
            // Gives -2 for no stored selection, -1 for a selection without a hyphen, otherwise the
            // hyphen position. For example, "A1-B2" yields "BDLoad_XP_A1", "BDLoad_XP_B2" and
            // "A1-B2", while "A1" yields "BDLoad_XP_A1" and "A1".
            int hyphenIndex = settingsSelection?.IndexOf('-') ?? -2;
            string[] possibleKeys = hyphenIndex switch
            {
                -2 => Array.Empty<string>(),
                -1 => new[] { "BDLoad_XP_" + settingsSelection, settingsSelection! },
                _ => new[]
                {
                    "BDLoad_XP_" + settingsSelection![..hyphenIndex],
                    "BDLoad_XP_" + settingsSelection[(hyphenIndex + 1)..], settingsSelection
                }
            };
            foreach ((string n, string fam, string sha, TItem up, TItem lo) in combinations)
            {
                // No matrices and no cancellation, so the score reflects the pair at its stored
                // occlusion position, independent of any current move or rotate.
                TeethmasterFitInfo info = await FitOrEvaluateTeethmasterAsync(up.ID, lo.ID, null, null, false);
                TeethMasterModel model = new()
                {
                    Key = n,
                    InformationUpperJaw = ConvertU(up),
                    UpperID = up.ID,
                    InformationLowerJaw = ConvertL(lo),
                    LowerID = lo.ID,
                    FittingScore = info.Score
                };
                model.Name.Set(n);
                model.Version.Set(up.Version ?? lo.Version);
                model.FamilyName.Set(fam);
                model.TeethShape.Set(sha);
                model.FittingCategory.Set(ToCategory(info.Info));
                // Highlights every model whose key matches any candidate from the stored
                // selection, ignoring case.
                model.ShowBold.Set(possibleKeys.Any(s => string.Equals(n, s, StringComparison.OrdinalIgnoreCase)));
                Augment(model, up, lo, n);
                AugmentModel(model, up, lo);
                models.Add(model);
                region.Increment();
            }
        }

        // Later code depends on this order. GetSelectedTeethmasterOnLoad's final fallback and the
        // unfiltered Solbenor list both start with the best score.
        models = models.OrderByDescending(o => o.FittingScore).ToList();
        foreach (TeethMasterModel model in models)
        {
            // Each field is looked up as a lower-cased resource key. A blank result keeps the raw
            // value, and bow-width results are lower-cased as well.
            string sizeL = Resources.GetString(model.SizeL.Value.ToLower());
            model.SizeL.Set(!string.IsNullOrWhiteSpace(sizeL) ? sizeL : model.SizeL.Value);
            string bowWidthL = Resources.GetString(model.BowWidthL.Value.ToLower()).ToLower();
            model.BowWidthL.Set(!string.IsNullOrWhiteSpace(bowWidthL) ? bowWidthL : model.BowWidthL.Value);
            string sizeU = Resources.GetString(model.SizeU.Value.ToLower());
            model.SizeU.Set(!string.IsNullOrWhiteSpace(sizeU) ? sizeU : model.SizeU.Value);
            // ReSharper disable once StringLiteralTypo
            string bowWidthU = Resources.GetString(model.BowWidthU.Value.ToLower()).ToLower();
            model.BowWidthU.Set(!string.IsNullOrWhiteSpace(bowWidthU) ? bowWidthU : model.BowWidthU.Value);
            if (Resources.AppModeProperty.Value != EAppMode.DentalCADAdder
                && !(Resources.AppModeProperty.Value == EAppMode.dentalDesigner))
            {
                string otherNameL = "";
                if (ShowLJ)
                {
                    // Short name: first letter of the size, first letter of the bow width, then
                    // the tooth count. For example, size "Small", bow width "wide" and 14 teeth
                    // give "Sw14".
                    otherNameL = $"{model.SizeL.Value.Substring(0, 1)}{model.BowWidthL.Value.Substring(0, 1)}{model.InformationLowerJaw.Teeth}";
                }

                string otherNameU = "";
                if (ShowUJ)
                {
                    otherNameU = $"{model.SizeU.Value.Substring(0, 1)}{model.BowWidthU.Value.Substring(0, 1)}{model.InformationUpperJaw.Teeth}";
                }

                // With both jaws shown the parts are joined by a hyphen, as in "Sw14-Mn12".
                // Otherwise the hidden jaw's part is empty and the other part stands alone.
                model.Name.Set(!ShowUJ || !ShowLJ ? otherNameU + otherNameL : otherNameU + "-" + otherNameL);
            }
        }
        // Models is cleared and refilled rather than replaced, so bindings to the collection stay
        // valid.
        Models.Clear();
        await Models.UIAddRangeAsync(models);
        RefreshFilterList();

        // Any fit value other than NotSuitable or Suitable maps to AlmostSuitable.
        static TeethMasterModel.Category ToCategory(eTeethmasterFitInfo fitInfo) => fitInfo switch
        {
            eTeethmasterFitInfo.NotSuitable => TeethMasterModel.Category.NotSuitable,
            eTeethmasterFitInfo.Suitable => TeethMasterModel.Category.Suitable,
            _ => TeethMasterModel.Category.AlmostSuitable
        };
    }

    protected virtual void AugmentModel(TeethMasterModel tmm, TItem u, TItem l)
    {
        tmm.HasLoads.Set(false);
        tmm.HasConfigurableLoads.Set(false);
    }
    /// <summary>
    /// Builds the message pair for the tool renderers from the current per-jaw matrices.
    /// ColliderObjects stays null here; if the pair is not evaluated,
    /// UpdateTeethmasterRendererAsync passes that null to UpdateCollidersAsync and the collision
    /// set is cleared.
    /// </summary>
    protected (TeethMasterMessage l, TeethMasterMessage u) GetNewMessages(bool reset)
    {
        (Matrix4x4 lowerT, Matrix4x4 upperT) = GetLowerUpperMatrices(ComputeTransformation());
        TeethMasterMessage lTMM = new(this, lowerT), uTMM = new(this, upperT);
        // Lower-jaw scene objects follow the current delta transform whenever new messages are
        // built.
        TransformLowerJawRenderers();
        lTMM.ShowColliders = uTMM.ShowColliders = true;
        lTMM.ResetCollidersVisibility = uTMM.ResetCollidersVisibility = reset;
        // A jaw that is not shown is flagged as antagonist in both messages.
        lTMM.LowerJawIsAntagonist = uTMM.LowerJawIsAntagonist = !ShowLJ;
        lTMM.UpperJawIsAntagonist = uTMM.UpperJawIsAntagonist = !ShowUJ;
        lTMM.ColliderObjects = uTMM.ColliderObjects = null!;
        return (lTMM, uTMM);
    }

    /// <summary>
    /// Returns false and leaves the messages untouched when nothing is selected, or when a
    /// cancellable evaluation was cancelled. The caller then keeps the previous CurrentScore.
    /// </summary>
    protected async Task<bool> AugmentMessagesAsync(TeethMasterMessage lMsg, TeethMasterMessage uMsg, TeethMasterModel? value, bool cancellable)
    {
        if (value == null) return false;
        TransformLowerJawRenderers();
        TeethmasterFitInfo r = await ComputeFittingScoreAndColliders(value, cancellable);
        if (cancellable && r.Cancelled) return false;
        lMsg.TeethMasterHandleLJ = uMsg.TeethMasterHandleLJ = HandleL;
        lMsg.TeethMasterHandleUJ = uMsg.TeethMasterHandleUJ = HandleU;
        AugmentMessage(lMsg, uMsg, r);
        return true;
    }

    /// <summary>
    /// Moves every lower-jaw renderer except the lower handle, blue-extension objects and milling
    /// blanks. Jaw renderers get m as their jaw transform; all others get it as their world
    /// transform. Only the display changes; meshes are not touched.
    /// </summary>
    private void SetLowerJawRenderers(Matrix4x4 m)
    {
        D3DApp target = App.Current.D3DMain;
        RendererBase[] all = target.GetAllRenderers();
        eDentalObject[] blanks = MillingBlanks();
        foreach (RendererBase r in all)
        {
            eDentalObject o = r.CurrentDentalObject;
            if (!o.IsLower()) continue;
            if (o.Equals(HandleL)) continue;
            if (o.HasFlag(eDentalObject.Extension_Blue)) continue;
            if (blanks.Contains(o)) continue;
            if (r is DentalObjectRenderer dor) dor.JawTransform = m;
            else r.SetWorldTransform(m);
        }
    }

    protected void TransformLowerJawRenderers() => SetLowerJawRenderers(ComputeDeltaTransformation());

    /// <summary>
    /// Bakes the delta transform into the lower-jaw objects themselves, using the same exclusions
    /// as SetLowerJawRenderers. Slot-10 renderers (the stop planes) are disposed first so they are
    /// not left in place.
    /// </summary>
    private async Task TransformLowerJawObjectsAsync()
    {
        Matrix4x4 lJM = ComputeDeltaTransformation();
        eDentalObject[] edos = eDentalObject.Object.HasFlagOf();
        eDentalObject[] skip = ConvertInputSlot(10).ToArray();
        eDentalObject[] blanks = MillingBlanks();
        D3DApp target = App.Current.D3DMain;
        foreach (eDentalObject edo in skip)
        {
            RendererBase? r = target.GetRenderer<RendererBase>(edo);
            if (r == null) continue;
            await r.DisposeAsync();
        }
        foreach (eDentalObject edo in edos)
        {
            if (!edo.IsLower()) continue;
            if (edo.Equals(HandleL)) continue;
            if (edo.HasFlag(eDentalObject.Extension_Blue)) continue;
            if (blanks.Contains(edo)) continue;
            await VisLib.Core.Tools.Transform(lJM, edo, false).WaitUntilFinished();
        }
    }

    /// <summary>
    /// Places a flat marker at the object's point. Nothing is drawn when the object is absent from
    /// the state machine or has no point. Any earlier renderer for the object is disposed before
    /// the new one is registered under the same object.
    /// </summary>
    private async Task GenerateStopPlaneAsync(eDentalObject o)
    {
        if (!o.ExistsInSm()) return;
        Vector3? result = await VisLib.Core.Tools.GetPoint(o);
        if (result == null) return;
        RendererBase? oldR = App.Current.D3DMain.GetRenderer<RendererBase>(o);
        await (oldR?.DisposeAsync()).AwaitIfNonNull();
        RectanglePlaneRenderer p = new(0, o, App.Current.D3DMain);
        // The plane's box spans -10 to 10 on each axis before it is placed.
        await p.SetBBAsync(new QuickBoundingBox(new Vector3(-10), new Vector3(10)));
        p = await RendererBase.InitRendererAsync(p);
        App.Current.D3DMain.Register(o, p);
        // With row-vector System.Numerics matrices the quarter turn about Z is applied first, then
        // the translation to the point.
        p.World = Matrix4x4.CreateRotationZ(MathF.PI / 2) * Matrix4x4.CreateTranslation(result.Value);
        _planes.Add(p);
        p.CurrentDentalObject = o;
        await p.RefreshToStyle();
    }

    #endregion

    #region Restore State Method
    /// <summary>
    /// Picks the selection to show after loading. First it tries the candidate keys from the stored
    /// selection, in order. Next, when GetBoolean allows, it takes the first model whose key starts
    /// with the same character as the stored key size. Next, if there are two or more models, it
    /// takes the highest positive score. Finally it falls back to the first model, or null when
    /// Models is empty.
    /// </summary>
    private TeethMasterModel? GetSelectedTeethmasterOnLoad()
    {
        TeethMasterModel? result = null;
        if (DataManager.Instance.HasSolbeNorelection)
        {
            string? settingsSelection = SettingsManager.Instance.SolbeNorelection;
            int hyphenIndex = settingsSelection?.IndexOf('-') ?? -2;
            string[] possibleKeys = hyphenIndex switch
            {
                -2 => Array.Empty<string>(),
                -1 => new[] { "BDLoad_XP_" + settingsSelection, settingsSelection! },
                _ => new[]
                {
                    "BDLoad_XP_" + settingsSelection![..hyphenIndex],
                    "BDLoad_XP_" + settingsSelection[(hyphenIndex + 1)..], settingsSelection
                }
            };
            foreach (string search in possibleKeys)
            {
                result = Models.FirstOrDefault(o => string.Equals(o.Key, search, StringComparison.OrdinalIgnoreCase));
                if (result != null) break;
            }
        }
        if ((result == null) && GetBoolean() && !string.IsNullOrEmpty(SettingsManager.Instance.KeySize))
        {
            // Only the first character of each key is compared; for example, a stored key size of
            // "M..." matches the first model whose key begins with 'M'.
            result = Models.FirstOrDefault(tm => tm.Key.First().Equals(SettingsManager.Instance.KeySize!.First()));
        }
        if ((result == null) && Models!.Count > 1)
        {
            result = Models.Where(o => o.FittingScore > 0).OrderByDescending(x => x.FittingScore).FirstOrDefault();
        }
        return result ?? Models.FirstOrDefault();
    }

    /// <summary>
    /// Appends the prefiltered models to Solbenor, best score first, and selects the top one. A
    /// null prefilter result selects null.
    /// </summary>
    protected async Task FilterTeethmasterResultAsync()
    {
        List<TeethMasterModel>? solbenorToSet = Prefilter();
        if (solbenorToSet is not null && solbenorToSet.Count > 1)
            solbenorToSet = solbenorToSet.OrderByDescending(x => x.FittingScore).ToList();
        await Solbenor.UIAddRangeAsync(solbenorToSet);
        await SelectedTeethmaster.SetAsync(solbenorToSet?.FirstOrDefault(), true);
    }

    /// <summary>
    /// Places one base object at the pair's occlusion matrix followed by m. If several items share
    /// the ID, the last one wins; with no match the transform stays identity. The final transform
    /// is skipped when the object's total transform already equals the target.
    /// </summary>
    private async Task SetNewTransformationBySelectedTeethmasterAsync(TeethMasterModel teethmaster, List<TItem> items,
        eDentalObject handle, Matrix4x4 m)
    {
        if (!handle.ExistsInSm()) return;
        Matrix4x4 tf = Matrix4x4.Identity;
        Matrix4x4? nM = null;
        TItem? info = default;
        if (handle.IsUpper())
            foreach (TItem item in items.Where(item => item.ID == teethmaster.UpperID))
            {
                info = item;
                nM = item.U().OcclusionPositionMatrix.Matrix;
            }
        if (handle.IsLower())
            foreach (TItem item in items.Where(item => item.ID == teethmaster.LowerID))
            {
                info = item;
                nM = item.L().OcclusionPositionMatrix.Matrix;
            }

        if (nM.HasValue)
        {
            tf = nM.Value * m;
        }

        Patch(handle, info!, tf);
        Matrix4x4? ctf = await VisLib.Core.Tools.GetTotalTransformAsync(handle);
        if (ctf == null) return;
        Matrix4x4 tTMtf = ctf.Value;
        if (tTMtf == tf) return;
        await VisLib.Core.Tools.Transform(tf, [handle]).WaitUntilFinished();
    }

    /// <summary>
    /// Keeps blank renderers aligned with the tool renderers. When a slot-4 object's visibility
    /// event fires, it gets the lower tool renderer's world matrix; a slot-5 object gets the upper
    /// one's. Objects are skipped when the matching tool renderer is missing.
    /// </summary>
    private Task DXRenderer_VisibilityChanged(RendererBase.VisibilityChangedEventArgs e)
    {
        (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
        foreach (eDentalObject edo in ConvertInputSlot(4))
        {
            if (e.Src != edo) continue;
            Matrix4x4? lM = lR?.WorldM;
            if (lM == null) continue;
            App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(edo)?.SetWorldTransform(lM.Value);
        }
        foreach (eDentalObject edo in ConvertInputSlot(5))
        {
            if (e.Src != edo) continue;
            Matrix4x4? uM = uR?.WorldM;
            if (uM == null) continue;
            App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(edo)?.SetWorldTransform(uM.Value);
        }

        return Task.CompletedTask;
    }
    #endregion

    #region Callbacks for Controller
    /// <summary>
    /// Loads the selected pair onto the two handles, then configures interaction and refreshes the
    /// tool renderers. A null selection runs OnResetAsync instead.
    /// </summary>
    private async Task SetSelectedTeethmasterAsync(bool writeHistory)
    {
        TeethMasterModel? teethmaster = SelectedTeethmaster.Value;
        if (teethmaster == null)
        {
            await OnResetAsync();
            return;
        }
        IBaseItemsLPL<TItems, TItem> lib = await GetLibraryAsync();
        List<TItem> items = await lib.Items.FromUIAsync();
        string lPath = "", uPath = "";
        Matrix4x4? upperOcclusionPositionMatrix = default;
        Matrix4x4? lowerOcclusionPositionMatrix = default;
        // Upper and lower IDs may match different items or the same one; each one's path and
        // occlusion matrix come from its own match.
        foreach (TItem item in items)
        {
            if (item.ID == teethmaster.UpperID)
            {
                uPath = Legacy.CombinePaths(item.LibraryFolder, item.UpperJawFilename);
                upperOcclusionPositionMatrix = item.U().OcclusionPositionMatrix.Matrix;
            }

            if (item.ID == teethmaster.LowerID)
            {
                lPath = Legacy.CombinePaths(item.LibraryFolder, item.LowerJawFilename);
                lowerOcclusionPositionMatrix = item.L().OcclusionPositionMatrix.Matrix;
            }
        }
        using BusyMessage.RegionByResource rbr = new("Message_Teethmaster_Load");

        bool usedFastRenderLogic = true;
        // Both loads always run, because &= evaluates its right side even when the flag is already
        // false. Each occlusion transform is applied only while every load so far has succeeded.
        // For example, a failed upper load skips the lower transform but still loads the lower
        // mesh.
        using (MuteWarningsRegion _ = new())
        {
            LTSFile? lFile =
                await LTSFile.TryGetFileFromPathAsync(uPath);

            usedFastRenderLogic &= await VisLib.Core.Tools.SetMesh(lFile!, HandleU).WaitUntilFinishedAndReportStatusEx();
            if (upperOcclusionPositionMatrix.HasValue && usedFastRenderLogic)
                await VisLib.Core.Tools.Transform(upperOcclusionPositionMatrix.Value, [HandleU]).WaitUntilFinishedAndReportStatusEx();

            lFile =
                await LTSFile
                    .TryGetFileFromPathAsync(lPath);

            usedFastRenderLogic &= await VisLib.Core.Tools.SetMesh(lFile!, HandleL).WaitUntilFinishedAndReportStatusEx();
            if (lowerOcclusionPositionMatrix.HasValue && usedFastRenderLogic)
                await VisLib.Core.Tools.Transform(lowerOcclusionPositionMatrix.Value, [HandleL]).WaitUntilFinishedAndReportStatusEx();
        }

        (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
        // On any failed load both handles are destroyed and the tool renderers are reset to
        // identity with no blanks. The user is told which pair failed and the step is reset, so no
        // half-loaded pair remains.
        if (!usedFastRenderLogic)
        {
            await VisLib.Core.Tools.Destroy([HandleU, HandleL]).WaitUntilFinishedAndReportStatusEx();
            await Dental.Utils.Extensions.WhenAllNonNull(new[]
            {
                uR?.SetTeethmasterAsync(new(this, 0, true, !ShowLJ, !ShowUJ, Matrix4x4.Identity), new List<eDentalObject>()),
                lR?.SetTeethmasterAsync(new(this, 0, true, !ShowLJ, !ShowUJ, Matrix4x4.Identity), new List<eDentalObject>())
            });
            await MainViewModel.InformationDialog(Resources.GetString("UsePackage_BadContent_Title"),
                Resources.GetString("UsePackage_BadContent", $"{teethmaster.FamilyName.Value}{teethmaster.TeethShape.Value}{teethmaster.Name.Value}"),
                new DialogID(0));
            await OnResetAsync();
            return;
        }
        eDentalObject[] millingBlanks = MillingBlanks();
        // Collisions are cleared before the renderers are repositioned.
        await UpdateCollidersAsync(null);
        (Matrix4x4 lowerT, Matrix4x4 upperT) = GetLowerUpperMatrices(ComputeTransformation());
        TransformLowerJawRenderers();
        await Dental.Utils.Extensions.WhenAllNonNull(new[]
        {
            uR?.SetTeethmasterAsync(new(this, HandleU, true, !ShowLJ, !ShowUJ, upperT), millingBlanks),
            lR?.SetTeethmasterAsync(new(this, HandleL, true, !ShowLJ, !ShowUJ, lowerT), millingBlanks)
        });

        // Split interaction needs both the subclass's permission and direct mode. The per-drag
        // callback, axis constraint and pivot are switched together, so leaving split mode
        // restores the defaults.
        bool canSplit = CanSplit() && DirectInteractionMode.Value;
        if (uR != null)
            await uR.IsInteractive.SetAsync(canSplit);
        if (lR != null)
            await lR.IsInteractive.SetAsync(canSplit);


        D3DApp target = App.Current.D3DMain;
        if (canSplit)
        {
            target.AfterInteractionMadeAsync.Add(CallbackAsync);
            // Dragging is limited to the X or the Y axis, pivoting on the centroid, while the
            // sets are moved individually.
            target.Constraints.Set(D3DApp.EConstraints.MesialDistalBuccalLingual);
            target.Pivot.Set(D3DApp.EPivot.Centroid);
        }
        else
        {
            target.AfterInteractionMadeAsync.Remove(CallbackAsync);
            target.Constraints.Set(D3DApp.EConstraints.Default);
            target.Pivot.Set(D3DApp.EPivot.Origin);
        }

        // The placeholder entry is shown without evaluation.
        if (teethmaster.Name.Value.Equals(Resources.GetString("WizardContent_Teethmaster_ChooseTeethmaster")))
            await UpdateTeethmasterRendererAsync(evaluateTeethmaster:false);
        else
            await UpdateTeethmasterRendererAsync();
        await BlankMadness1Async(lib.Config, teethmaster);
        // A history restore never records a new entry. Otherwise an entry is added only when
        // writing is requested and the step is visible.
        if (HistoryManager.Instance.IsRestoring) writeHistory = false;
        if (writeHistory && ExtIsVisible.Value)
        {
            string str = Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_TeethmasterChanged",
                null, new[] { teethmaster.Key.ToUpper() });
            await AddHistoryItemAsync(str);
        }
    }
    /// <summary>
    /// Runs after each drag in the scene. In direct split mode it copies the dragged poses into the
    /// move/rotate parameters; lower runs first, so when both renderers exist the upper pose is the
    /// one left in the parameters. A history entry is always added.
    /// </summary>
    private async Task CallbackAsync(RendererBase[] args)
    {
        (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
        if (DirectInteractionMode.Value && CanSplit())
        {
            if (lR != null)
            {
                await SetParametersFromMatrixAsync(lR.VisibleWorld);
            }

            if (uR != null)
            {
                await SetParametersFromMatrixAsync(uR.VisibleWorld);
            }
        }
        await AddHistoryItemAsync("HistoryItem_TeethmasterManuallyPositioned");
    }
    #endregion

    #region Callbacks for View
    /// <summary>
    /// Rebuilds the messages, evaluates the selection when asked and, if that succeeds, shows the
    /// new score. Collisions come from the lower message, so a skipped or cancelled evaluation
    /// leaves null and clears the collision set.
    /// </summary>
    protected async Task UpdateTeethmasterRendererAsync( bool evaluateTeethmaster = true, bool cancellable=true)
    {
        (TeethMasterMessage lMsg, TeethMasterMessage uMsg) = GetNewMessages(false);
        if (evaluateTeethmaster &&
            await AugmentMessagesAsync(lMsg, uMsg, SelectedTeethmaster.Value, cancellable: cancellable))
        {
            CurrentScore.Set(lMsg.Score);
        }


        await UpdateCollidersAsync(lMsg.ColliderObjects);
        eDentalObject[] millingBlanks = MillingBlanks();
        (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
        await Dental.Utils.Extensions.WhenAllNonNull(new[]
        {
            uR?.SetTeethmasterAsync(uMsg, millingBlanks),
            lR?.SetTeethmasterAsync(lMsg, millingBlanks)
        });
    }

    /// <summary>
    /// Scores the selection at its current per-jaw matrices, unlike ModelAsync, which scores at the
    /// native position.
    /// </summary>
    protected Task<TeethmasterFitInfo> ComputeFittingScoreAndColliders(TeethMasterModel teethmaster, bool cancellable=false)
    {
        (Matrix4x4 lowerT, Matrix4x4 upperT) = GetLowerUpperMatrices(ComputeTransformation());
        return FitOrEvaluateTeethmasterAsync(teethmaster.UpperID, teethmaster.LowerID, lowerT, upperT, cancellable);
    }
    /// <summary>
    /// A null argument clears LastCollisions and returns without touching any renderer, so earlier
    /// Colliding flags stay as they were. Otherwise every collider and base renderer is updated in
    /// parallel. Colliding is on only when the object is in the filtered set and CanCollide allows
    /// it.
    /// </summary>
    protected async Task UpdateCollidersAsync(ICollection<eDentalObject>? collisions)
    {
        LastCollisions.Clear();
        if (collisions == null) return;
        HashSet<eDentalObject> correctionPlanesToShow = GetCorrectionPlanes(collisions);
        LastCollisions.UnionWith(correctionPlanesToShow);
        eDentalObject[] colliders = Colliders().Union(Bases()).ToArray();
        IEnumerable<Task> tasks = colliders.Select(async o =>
        {
            RendererBase? renderer = App.Current.D3DMain.GetRenderer<RendererBase>(o);
            if (renderer == null) return;
            await renderer.Colliding.SetAsync(correctionPlanesToShow.Contains(o) && CanCollide(), false);
            await renderer.RefreshToStyle();
        });
        await Task.WhenAll(tasks);
    }


    protected virtual HashSet<eDentalObject> GetCorrectionPlanes(ICollection<eDentalObject> cs) => [];
    #endregion

    #region Get things
    /// <summary>
    /// Lists the correction planes that apply to the active jaws. When model analysis steps are
    /// inactive the list is empty.
    /// </summary>
    protected static IEnumerable<eDentalObject> GetAllCorrectionPlanes()
    {
        DataManager data = DataManager.Instance;

        bool upperActive = !data.GetConditionValue("antagonistupperjaw");
        bool lowerActive = !data.GetConditionValue("antagonistlowerjaw");
        bool notMA = !data.ModelAnalysisStepsActive;

        int corrArea = data.CorrectionAreaMethodForCore();
        List<eDentalObject> correctionPlanesToShow = [];

        // Holds the inverse of the stored setting.
        bool isAdvancedModelAnalysisOn = !SettingsStoreCAD.AdvancedModelAnalysisIsOn;

        if (notMA)
        {
            return correctionPlanesToShow;
        }

        if (lowerActive && isAdvancedModelAnalysisOn)
        {
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLMK);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLMA);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLSW);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLPW);
        }

        if (upperActive)
        {
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUPZ);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUSZ);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUMK);
            if (!isAdvancedModelAnalysisOn)
            {
                correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUPO);
                correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUSO);
            }
        }



        // With correction-area method 1, or with the flag above set, only the first group is
        // returned. Otherwise the extra upper and lower planes are appended.
        if ((corrArea == 1) || isAdvancedModelAnalysisOn)
            return correctionPlanesToShow;


        if (upperActive)
        {
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUPS);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneUSS);
        }

        if (lowerActive)
        {
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLPZ);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLSZ);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLPS);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLSS);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLPO);
            correctionPlanesToShow.Add(eDentalObject.CorrectionPlaneLSO);
        }

        return correctionPlanesToShow;
    }

    /// <summary>
    /// Returns (lower, upper). In direct mode each comes from its tool renderer, or identity when
    /// that renderer is missing. In indirect mode each is the accumulated matrix, followed by allM
    /// only if accumulation is on for that jaw.
    /// </summary>
    protected (Matrix4x4, Matrix4x4) GetLowerUpperMatrices(Matrix4x4 allM)
    {
        if (DirectInteractionMode.Value)
        {
            (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
            return (lR?.WorldM ?? Matrix4x4.Identity, uR?.WorldM ?? Matrix4x4.Identity);
        }
        else
        {
            //Order is important !
            Matrix4x4 lM = _accumulatedLower * (AccumulateLower.Value ? allM : Matrix4x4.Identity);
            Matrix4x4 uM = _accumulatedUpper * (AccumulateUpper.Value ? allM : Matrix4x4.Identity);
            return (lM, uM);
        }
    }

    /// <summary>
    /// Renderers are fetched upper first but returned as (lower, upper), matching
    /// GetLowerUpperMatrices.
    /// </summary>
    protected static (SolbeNorelectToolRenderer?, SolbeNorelectToolRenderer?) GetTeethmasterRenderers()
    {
        D3DApp target = App.Current.D3DMain;
        SolbeNorelectToolRenderer? uR = target.GetRenderer<SolbeNorelectToolRenderer>(eToolObject.TM_SpaceFull_U);
        SolbeNorelectToolRenderer? lR = target.GetRenderer<SolbeNorelectToolRenderer>(eToolObject.TM_SpaceFull_L);
        return (lR, uR);
    }
    #endregion

    #region Handle Front End Changes

    /// <summary>
    /// Moves pose data between the two modes. If the mode is indirect and splitting is allowed, the
    /// selected object's jaw pose is written into the move/rotate parameters. Otherwise each tool
    /// renderer gets the indirect-mode matrix for its jaw.
    /// </summary>
    public async Task SwitchDirectionInteractionModeAsync()
    {
        (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
        //when last selection was splitted and we want to move both together, we have to take the position of the selected object!
        if (!DirectInteractionMode.Value && CanSplit())
        {
            eDentalObject o = Adapter.SelectedItem.Value;

            bool isLower = o.IsLower();
            if (lR != null && isLower)
            {
                await SetParametersFromMatrixAsync(lR.VisibleWorld);
            }

            if (uR != null && !isLower)
            {
                await SetParametersFromMatrixAsync(uR.VisibleWorld);
            }
        }
        else
        {
            Matrix4x4 allM = ComputeTransformation();
            Matrix4x4 lM = _accumulatedLower * (AccumulateLower.Value ? allM : Matrix4x4.Identity);
            Matrix4x4 uM = _accumulatedUpper * (AccumulateUpper.Value ? allM : Matrix4x4.Identity);
            if (lR != null) lR.WorldM = lM;
            if (uR != null) uR.WorldM = uM;
        }
    }

    /// <summary>
    /// Writes a pose into the six move/rotate parameters. A matrix that cannot be decomposed into
    /// angles is ignored. Freezing is raised for all six writes and lowered in finally, even if a
    /// setter throws.
    /// </summary>
    private async Task SetParametersFromMatrixAsync(Matrix4x4 m)
    {
        Vector3 translation = m.Translation;
        Vector3? angles = m.DecomposeToEulerAngles();
        if (angles == null) return;
        try
        {
            Freezing = true;
            await MoveX.SetValueAsync(translation.X);
            await MoveY.SetValueAsync(translation.Y);
            await MoveZ.SetValueAsync(translation.Z);

            // Radians to degrees; for example, an angle of π/2 becomes 90.
            const float radToGrad = (float)(180.0 / Math.PI);
            await RotateX.SetValueAsync(angles.Value.X * radToGrad);
            await RotateY.SetValueAsync(angles.Value.Y * radToGrad);
            await RotateZ.SetValueAsync(angles.Value.Z * radToGrad);
        }
        finally
        {
            Freezing = false;
        }
    }
    #endregion

    #region Forward Access
    /// <summary>
    /// Resets constraints and accumulated matrices both ways. On show, the handles are destroyed
    /// before the base runs so stale pair meshes are not reused, and event handlers are attached.
    /// On hide, the handlers are detached, blank transforms are reset and the stop planes are
    /// disposed.
    /// </summary>
    public override async Task OnVisibilityChanged(bool show)
    {
        D3DApp target = App.Current.D3DMain;
        target.Constraints.Set(D3DApp.EConstraints.Default);
        _accumulatedLower = Matrix4x4.Identity;
        _accumulatedUpper = Matrix4x4.Identity;
        if (show)
        {
            await target.SafeDestroyObjectAsync(HandleU);
            await target.SafeDestroyObjectAsync(HandleL);
        }
        await base.OnVisibilityChanged(show);
        if (show)
        {
            target.HideArrows.Set(true);
            RendererBase.VisibilityChangedAsync.Add(DXRenderer_VisibilityChanged);
            if (CanSplit() && DirectInteractionMode.Value)
                target.AfterInteractionMadeAsync.Add(CallbackAsync);
        }
        else
        {
            target.HideArrows.Set(false);
            RendererBase.VisibilityChangedAsync.Remove(DXRenderer_VisibilityChanged);
            target.AfterInteractionMadeAsync.Remove(CallbackAsync);
        }


        if (!show)
        {
            foreach (eDentalObject edo in ConvertInputSlot(4))
            {
                target.GetRenderer<RendererBase>(edo)?.ResetWorldTransform();
            }
            foreach (eDentalObject edo in ConvertInputSlot(5))
            {
                target.GetRenderer<RendererBase>(edo)?.ResetWorldTransform();
            }
        }
        if (show)
        {
            foreach (eDentalObject edo in ConvertInputSlot(9))
            {
                if (target.GetRenderer<RendererBase>(edo) is not { } r) continue;
                await r.Unused.SetAsync(true);
            }
        }
        if (show)
        {
            // Slot contents may have changed while hidden, so the jaw-presence flags and the
            // properties that depend on them are recomputed before the planes and renderers are
            // rebuilt.
            HasUpperObjects.UpdateSelfAndDependent();
            HasLowerObjects.UpdateSelfAndDependent();
            foreach (eDentalObject edo in ConvertInputSlot(10))
            {
                await GenerateStopPlaneAsync(edo);
            }
            // Not cancellable, so opening the step always ends with a fully evaluated score.
            await UpdateTeethmasterRendererAsync(cancellable: false);
        }
        else
        {
            foreach (RectanglePlaneRenderer p in _planes)
            {
                await p.DisposeAsync();
            }
            _planes.Clear();
        }
    }
    /// <summary>
    /// Builds the model list and, unless this is a stateless core restore, fills Solbenor and picks
    /// the load-time selection. A stateless restore leaves the selection null.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        LastCollisions.Clear();
        IBaseItemsLPL<TItems, TItem> lib = await GetLibraryAsync();
        await ModelAsync(lib);
        UsedBiteOpening.Set(ActualBiteOpening?.Value ?? float.NaN);

        if (!HistoryManager.Instance.IsStateLessCoreRestore)
        {
            await Solbenor.UIAddRangeAsync(Models, true, false);
            await SelectedTeethmaster.SetAsync(GetSelectedTeethmasterOnLoad(), true);
        }
        else
        {
            await SelectedTeethmaster.SetAsync(null, true);
        }
    }
    public override bool UsesBothJaws => true;
    public override async Task UninitializeAsync(bool cleanupVisualization)
    {
        // Clearing the selection first runs the reset path before the base tears down.
        await SelectedTeethmaster.SetAsync(null!);
        await base.UninitializeAsync(cleanupVisualization);
    }
    /// <summary>
    /// Always writes the selection key and the mode. The accumulated matrices are written only when
    /// splitting is allowed, and the per-jaw matrices only in direct mode.
    /// </summary>
    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        parameters.AddOrReplaceNoCase(TagTeethmasterKey, SelectedTeethmaster.Value?.Key);
        parameters.AddOrReplaceNoCase(TagDirectManipulation, DirectInteractionMode.Value);
        if (CanSplit())
        {
            parameters.AddOrReplaceNoCase(TagAccumulatedUpperMatrix, _accumulatedUpper);
            parameters.AddOrReplaceNoCase(TagAccumulatedLowerMatrix, _accumulatedLower);
        }

        if (!DirectInteractionMode.Value) return;
        (Matrix4x4 lowerT, Matrix4x4 upperT) = GetLowerUpperMatrices(ComputeTransformation());
        parameters.AddOrReplaceNoCase(TagUpperMatrix, upperT);
        parameters.AddOrReplaceNoCase(TagLowerMatrix, lowerT);
    }
    /// <summary>
    /// Restores from saved data. Models are rebuilt only when the bite opening moved by at least
    /// 0.001 since the last build; for example, 0.5 versus 0.5004 keeps the current models. A saved
    /// key that no longer exists falls back to the load-time choice, and direct mode is forced off
    /// when splitting is not allowed.
    /// </summary>
    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        await base.RestoreToolStateAsync(e);
        CanFreeze.UpdateSelfAndDependent();
        Dictionary<string, string>? data = e?.OptionalData;
        float actualBiteOpening = ActualBiteOpening?.Value ?? float.MaxValue;
        if (Math.Abs(actualBiteOpening) < 0.001)
            actualBiteOpening = 0;
        if (Math.Abs(actualBiteOpening - _usedBiteOpening) >= 0.001)
        {
            IBaseItemsLPL<TItems, TItem> lib = await GetLibraryAsync();
            await ModelAsync(lib);
        }
        UsedBiteOpening.Set(ActualBiteOpening?.Value ?? float.NaN);
        await Solbenor.UIAddRangeAsync(Models, true, false);
        TeethMasterModel? sm = null;
        string? key = data.GetSafelyC(TagTeethmasterKey);
        if (!string.IsNullOrEmpty(key))
        {
            sm = Models?.FirstOrDefault(o => o.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        }
        sm ??= GetSelectedTeethmasterOnLoad();
        e.ParseSafely(TagDirectManipulation, out bool direct, false, Conversions.AsBool);
        if (!CanSplit()) direct = false;
        await DirectInteractionMode.SetAsync(direct, false, false);
        e.ParseSafely(TagAccumulatedUpperMatrix, out Matrix4x4? accuU);
        e.ParseSafely(TagAccumulatedLowerMatrix, out Matrix4x4? accuL);
        _accumulatedUpper = accuU ?? Matrix4x4.Identity;
        _accumulatedLower = accuL ?? Matrix4x4.Identity;
        await SelectedTeethmaster.SetAsync(sm);
        await UpdateTeethmasterRendererAsync(cancellable: false);
        // The pair is reloaded first, then the saved per-jaw matrices are assigned, so they
        // override the positions the reload set. A missing matrix becomes identity.
        if (DirectInteractionMode.Value)
        {
            await SetSelectedTeethmasterAsync(false);
            e.ParseSafely(TagUpperMatrix, out Matrix4x4? mU);
            e.ParseSafely(TagLowerMatrix, out Matrix4x4? mL);
            (SolbeNorelectToolRenderer? lR, SolbeNorelectToolRenderer? uR) = GetTeethmasterRenderers();
            if (lR != null) lR.WorldM = mL ?? Matrix4x4.Identity;
            if (uR != null) uR.WorldM = mU ?? Matrix4x4.Identity;
        }

    }

    protected virtual async Task OnResetAsync()
        => await ((Task?)null).AwaitIfNonNull();
    #endregion

    #region Virtual TIP Properties for Working with Ext is Visible

    public override bool EarlyInit() => true;

    /// <summary>
    /// Style per input slot and object. Slots 4, 5, 6, 9, 10 and 11 show only while colliding and
    /// cannot be grabbed. Unknown slots return null.
    /// </summary>
    public override Style GetRefinedStyle(int slot, eDentalObject o)
    {
        bool coll = LastCollisions.Contains(o) && CanCollide();
        bool inExpand = InExpand();
        // Zero opacity makes 1 - opacity equal 1, so the expanded style is fully opaque.
        const float opacity = 0;
        switch (slot)
        {
            case 0:// u
            case 1:// l
                return inExpand
                    ? new Style
                    {
                        Opacity = 1 - opacity
                    }
                    : Style.Visible;
            case 2:// u planes
            case 3:// l planes
            case 7:// u orientation
            case 8:// l orientation
                return new(o.IsLower() ? ShowLJ : ShowUJ);
            case 4:// u blank
            case 5:// l blank
            case 6:// collider u cure
            case 9:// SM
            case 10://stop
            case 11: // correction planes
                return new(coll)
                {
                    CanGrab = false,
                    CanGrabAsWhole = false
                };
            case 12://bow width affects splint
                return new();
            default:
                return null;
        }
    }

    public override Style GetRefinedStyle(eToolObject o)
    {
        // Each blank tool object is hidden when its jaw is flagged as antagonist. Otherwise it can
        // be grabbed, or in expanded view is shown as a plain opaque style.
        bool reduceLight = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
        bool antagUpper = DataManager.Instance.GetConditionValue("antagonistupperjaw");
        bool inExpand = InExpand();
        const float opacity = 0;
        switch (o)
        {
            case eToolObject.TM_Explanation:
                return
                    (inExpand ? new Style { Opacity = opacity }
                    : Style.Invisible);
            case eToolObject.TM_SpaceFull_Dimmed:// dimmed blank
                return new() { Opacity = 1 - opacity };
            case eToolObject.TM_SpaceFull_L:// l blank
                return !reduceLight
                    ? (!inExpand ? Style.GrabbableVisible
                        : new Style { Opacity = 1 - opacity })
                    : Style.Invisible;
            case eToolObject.TM_SpaceFull_U:// u blank
                return !antagUpper
                    ? (!inExpand ? Style.GrabbableVisible
                        : new Style { Opacity = 1 - opacity })
                    : Style.Invisible;
            case eToolObject.TM_Letter_L:
                return new(!inExpand);
            case eToolObject.TM_Letter_U:
                return Style.Invisible;
            case eToolObject.TM_BowWidthLegend:// bow width
                return new(inExpand);
            default:
                return base.GetRefinedStyle(o);
        }
    }

    public override bool WithBiteOpening => true;

    public override bool ExternalBiteOpening => true;

    /// <summary>
    /// Parameter tags and identifiers of the inherited move/rotate controls for this step.
    /// </summary>
    public override string TagForBack => "TeethmasterForBackwards";


    public override string TagLeftRight => "TeethmasterLeftRight";

    public override string TagUpDown => "TeethmasterUpDown";

    public override string TagLeftRightRot => "TeethmasterLeftRightRot";

    public override string TagUpDownRot => "TeethmasterUpDownRot";

    public override string TagAroundRot => "TeethmasterAroundRot";

    public override ENumericParameterEnum ParAroundRot => ENumericParameterEnum.TeethMaster_RotateAround;

    public override ENumericParameterEnum ParUpDownRot => ENumericParameterEnum.TeethMaster_RotateUpDown;

    public override ENumericParameterEnum ParLeftRightRot => ENumericParameterEnum.TeethMaster_RotateLeftRight;

    public override ENumericParameterEnum ParUpDown => ENumericParameterEnum.TeethMaster_MoveUpDown;

    public override ENumericParameterEnum ParLeftRight => ENumericParameterEnum.TeethMaster_MoveLeftRight;

    public override ENumericParameterEnum ParForBack => ENumericParameterEnum.TeethMaster_MoveForBackwards;

    #endregion Visual Information

    #region Action Interface

    protected override Task AddHistoryItemAsync(string id) => HistoryManager.AddHistoryItemAsync(this, id, CollectParameters(), false);
    protected override IEnumerable<eDentalObject> GetMeshes() => [];
    /// <summary>
    /// Once the final freeze has started, parameter changes no longer redraw the renderers.
    /// </summary>
    protected override async Task ApplyObjectsTransformationAsync()
    {
        if (FinalFreezing) return;//only a safety
        await UpdateTeethmasterRendererAsync();
    }

    protected virtual void ResetObjectsTransformations()
    {
        _accumulatedLower = Matrix4x4.Identity;
        _accumulatedUpper = Matrix4x4.Identity;
    }
    protected void SetLowerObjectTransformationEqualToUpper()
    {
        _accumulatedLower = _accumulatedUpper;
    }

    /// <summary>
    /// A non-final freeze in indirect mode bakes the current per-jaw matrices into the accumulated
    /// ones; in direct mode it does nothing more. A final freeze needs a selection, stores its key
    /// as the remembered selection, then executes.
    /// </summary>
    protected override async Task<bool> FreezeObjectsTransformationAsync(bool final)
    {
        Matrix4x4 m = ComputeTransformation();
        TransformLowerJawRenderers();
        if (!final)
        {
            if (DirectInteractionMode.Value) return true;
            (_accumulatedLower, _accumulatedUpper) = GetLowerUpperMatrices(m);
            return true;
        }

        TeethMasterModel? tmm = SelectedTeethmaster.Value;
        if (null == tmm) return false;
        SettingsManager.Instance.SolbeNorelection = tmm.Key;
        return await ExecuteAsync(tmm, m);
    }

    protected override bool DisableFlipping => true;
    /// <summary>
    /// The options are rebuilt only when the library's runtime version changed while settings were
    /// open.
    /// </summary>
    public override async Task OnReactivatingAfterSettingsAsync()
    {
        await base.OnReactivatingAfterSettingsAsync();
        IBaseItemsLPL<TItems, TItem> lib = await GetLibraryAsync();
        if (_libRuntimeVersion != lib.GetRuntimeVersion())
            await RefreshOptionsAsync(lib);
    }
    public async Task RefreshOptionsAsync()
    {
        await RefreshOptionsAsync(await GetLibraryAsync());
    }
    /// <summary>
    /// Keeps the current key across the rebuild, falling back to the load-time choice when that key
    /// is gone. The pair is then reloaded without history.
    /// </summary>
    private async Task RefreshOptionsAsync(IBaseItemsLPL<TItems, TItem> lib)
    {
        TeethMasterModel? tm;
        {
            string? key = SelectedTeethmaster.Value?.Key;
            await ModelAsync(lib);
            UsedBiteOpening.Set(ActualBiteOpening?.Value ?? float.NaN);
            await Solbenor.UIAddRangeAsync(Models, true, false);
            TeethMasterModel? sm = null;
            if (!string.IsNullOrEmpty(key))
            {
                sm = Models?.FirstOrDefault(o => o.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            }
            tm = sm ?? GetSelectedTeethmasterOnLoad();
        }
        await SelectedTeethmaster.SetAsync(tm, true, false);
        await SetSelectedTeethmasterAsync(false);
    }

    /// <summary>
    /// The selected model is stored as JSON in the shared data before the base runs; a null
    /// selection is not stored.
    /// </summary>
    protected override Task<bool> ExecuteCoreAsync()
    {
        if (SelectedTeethmaster.Value is not null)
        {
            DataManager.Instance.AddData(EDataManagerDataType.SelectedTeethMaster, JsonConvert.SerializeObject(SelectedTeethmaster.Value));
        }
        return base.ExecuteCoreAsync();
    }

    protected virtual List<TeethMasterModel> Prefilter() => Models.ToList();

    #endregion

    #region Hook Points for Teethmaster Class

    protected virtual void RefreshFilterList() { }
    protected virtual bool GetBoolean() => true;
    protected virtual bool CanCollide() => false;
    protected virtual bool CanSplit() => false;
    /// <summary>
    /// Default rates the pair suitable with score 100 and an empty collider set, so every Colliding
    /// flag ends up off.
    /// </summary>
    protected virtual void AugmentMessage(TeethMasterMessage lMsg,
        TeethMasterMessage uMsg, TeethmasterFitInfo info)
    {
        lMsg.FitInfo = uMsg.FitInfo = eTeethmasterFitInfo.Suitable;
        lMsg.Score = uMsg.Score = 100;
        lMsg.ColliderObjects = uMsg.ColliderObjects = new();
    } 
    protected virtual bool InExpand() => false;

    protected virtual Task<TeethmasterFitInfo> FitOrEvaluateTeethmasterAsync(uint idUJ, uint idLJ, Matrix4x4? mLT = null, Matrix4x4? mUT = null, bool cancellable=false)
        => Task.FromResult(new TeethmasterFitInfo(eTeethmasterFitInfo.Suitable, 100, [], false));

    /// <summary>
    /// Applies the chosen pair for good. Lower-jaw objects are moved, the bite opening is zeroed,
    /// base meshes are loaded and transformed, and the handles receive the jaw meshes with the
    /// occlusion matrix, then the per-jaw matrix. With splitting allowed, a jaw without input
    /// meshes is skipped. Later steps still run after one fails, because success is combined with
    /// &amp;=.
    /// </summary>
    protected virtual async Task<bool> ExecuteAsync(TeethMasterModel teethmaster, Matrix4x4 allM)
    {
        (Matrix4x4 lowerT, Matrix4x4 upperT) = GetLowerUpperMatrices(allM);

        await TransformLowerJawObjectsAsync();
        await ActualBiteOpening!.SetValueAsync(0);

        TransformLowerJawRenderers();
        bool hasUpper = true;
        bool hasLower = true;
        if (CanSplit())
        {
            hasUpper = HasUpperObjects.Value;
            hasLower = HasLowerObjects.Value;
        }
        IBaseItemsLPL<TItems, TItem> lib = await GetLibraryAsync();
        List<TItem> items = await lib.Items.FromUIAsync();
        (TItem? upper, TItem? lower) = lib.Config.Match(teethmaster.Key);

        D3DApp target = App.Current.D3DMain;
        // Base meshes are loaded only when the key matches a config pair. Any failed load logs and
        // returns false before any base transform.
        if (upper != null && lower != null)
        {
            List<Task<eDentalObject?>> loads = new();
            if (hasUpper)
                loads.Add(CadTools.LoadTeethmasterMeshAsync(target, upper.LibraryFolder, upper.UpperOcclusalFilename, eDentalObject.BaseUpperOcclusal, false));
            if (hasLower)
                loads.Add(CadTools.LoadTeethmasterMeshAsync(target, lower.LibraryFolder, lower.LowerOcclusalFilename, eDentalObject.BaseLowerOcclusal, false));
            if (hasUpper)
                loads.Add(CadTools.LoadTeethmasterMeshAsync(target, upper.LibraryFolder, upper.UpperGingivaFilename, eDentalObject.BaseUpperGingiva, false));
            if (hasLower)
                loads.Add(CadTools.LoadTeethmasterMeshAsync(target, lower.LibraryFolder, lower.LowerGingivaFilename, eDentalObject.BaseLowerGingiva, false));
            eDentalObject?[] results = await loads.WhenAllNonNull();
            if (results.Any(result => !result.HasValue))
            {
                RunningLog.Instance.WriteLine("{0} *** Could not set all teethmaster meshes", nameof(ExecuteAsync));
                return false;
            }
        }

        // Without a config match, items are found by the model's IDs for the handle meshes.
        upper ??= items.FirstOrDefault(i => i.ID == teethmaster.UpperID);
        lower ??= items.FirstOrDefault(i => i.ID == teethmaster.LowerID);
        bool success = true;
        if (hasUpper)
        {
            await SetNewTransformationBySelectedTeethmasterAsync(teethmaster, items, eDentalObject.BaseUpperOcclusal, upperT);
        }
        if (hasLower)
        {
            await SetNewTransformationBySelectedTeethmasterAsync(teethmaster, items, eDentalObject.BaseLowerOcclusal, lowerT);
        }
        if (hasUpper)
        {
            await SetNewTransformationBySelectedTeethmasterAsync(teethmaster, items, eDentalObject.BaseUpperGingiva, upperT);
        }
        if (hasLower)
        {
            await SetNewTransformationBySelectedTeethmasterAsync(teethmaster, items, eDentalObject.BaseLowerGingiva, lowerT);
        }
        await TransformAdditionalObjectsAsync(lowerT, upperT);
        if (hasUpper)
        {
            LTSFile lFile = await upper!.LibraryFolder.GetFileAsync(upper.UpperJawFilename);
            success &= await VisLib.Core.Tools.SetMesh(lFile, HandleU).WaitUntilFinishedAndReportStatusEx();
            success &= await VisLib.Core.Tools.Transform(upper.U().OcclusionPositionMatrix.Matrix, [HandleU]).WaitUntilFinishedAndReportStatusEx();
        }
        if (hasLower)
        {
            LTSFile lFile = await lower!.LibraryFolder.GetFileAsync(lower.LowerJawFilename);
            success &= await VisLib.Core.Tools.SetMesh(lFile, HandleL).WaitUntilFinishedAndReportStatusEx();
            success &= await VisLib.Core.Tools.Transform(lower.L().OcclusionPositionMatrix.Matrix, [HandleL]).WaitUntilFinishedAndReportStatusEx();
        }
        if (hasUpper)
        {
            success &= await VisLib.Core.Tools.Transform(upperT, [HandleU]).WaitUntilFinishedAndReportStatus();
        }
        if (hasLower)
        {
            success &= await VisLib.Core.Tools.Transform(lowerT, [HandleL]).WaitUntilFinishedAndReportStatus();
        }
        return success;
    }
    protected virtual void Patch(eDentalObject h, TItem info, Matrix4x4 m) { }
    protected virtual Task BlankMadness1Async(TItems config, TeethMasterModel model) => Task.CompletedTask;
    protected virtual Task TransformAdditionalObjectsAsync(Matrix4x4 lM, Matrix4x4 uM) => Task.CompletedTask;
    #endregion
}
