/*
 * Drives the free-forming brush tool that sculpts the gum meshes of both jaws and, in the BDS app
 * mode, the gingiva template, pocket and remesh tools of a denture design. The constructor derives
 * the UI state from the antagonist flags, the base and teeth configurations and the app mode, then
 * registers the strength and brush-size parameters and builds the commands. OnVisibilityChanged
 * builds collision meshes and sends brush mode, size, strength and colliders to the renderers
 * through SendFreeFormingMessageAsync; each finished edit then becomes a history item. Hiding the
 * view releases and destroys those meshes. Gingiva recording keeps stored copies of slots 0 and 1
 * from the start of recording, and export compares them with the current meshes to build
 * heightmaps, previews and a zipped package. Executing finalizes edits, cleans the gum meshes,
 * pockets both slots and merges each jaw's gum and teeth into a combined mesh.
 */
#nullable enable
using Dental.CAD.History;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.LibraryReaders;
using Dental.CAD.Logic;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Pages;
using Dental.Utils.Parameters;

using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Managing;
using Dental.VisLib.Messages;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils.Managing;
using Vortice.Mathematics;
using Windows.System;
using Color = Vortice.Mathematics.Color;
using CoreTools = Dental.VisLib.Core.Tools;

namespace Dental.CAD.ViewModels;

/// <summary>
/// Implements the view model backend for the Free Forming tool, allowing users to perform
/// freeform sculpting and smoothing operations on jaw models and create full dentures.
/// Supports brush-based deformation and gingiva template application.
/// </summary>
public class FreeFormingViewModel : FlipJawsVMBase
{
    /// <summary>
    /// Cell size passed to RequestCollideableMeshes for every collider when the view is shown.
    /// </summary>
    public const float CollisionCellsize = 1f;
    /// <summary>
    /// Each tag is appended to DefaultPrefix(args) to form the identifier of its registered
    /// parameter.
    /// </summary>
    public const string TagFreeformingStrength = "@FreeFormingStrength";
    public const string TagFreeformingRadius = "@FreeFormingRadius";
    public const string TagGingivaTemplateApplyStrength = "@FreeForming_GingivaTemplateApply_LabelStrength";

    #region Properties and Fields

    /// <summary>
    /// Brush strength from 0 to 100, default 10, step 1. Its source setting is swapped whenever the
    /// mode changes. SendFreeFormingMessageAsync negates it in Remove mode, and Ctrl plus the mouse
    /// wheel adjusts it.
    /// </summary>
    private readonly SingleRangeParameter _strengthParameter;
    /// <summary>
    /// Brush size from 0.1 to 5, default 2, step 0.1. Shift plus the mouse wheel adjusts it, and
    /// any change resends the brush message.
    /// </summary>
    private readonly SingleRangeParameter _brushSizeParameter;
    /// <summary>
    /// Template strength in percent. ApplyGingivaTemplateCmdAsync divides it by 100, so 150 scales
    /// every template magnitude by 1.5.
    /// </summary>
    public readonly SingleRangeParameter _applyStrengthParameter;

    /// <summary>
    /// Gets an array of parameters that are bound to the UI controls for applying the gingiva template.
    /// </summary>
    public IValueParameter[] BindingApplyStrengthParameter => [_applyStrengthParameter];

    /// <summary>
    /// Computed once from the constructor arguments. The parameters build their identifiers with
    /// their own DefaultPrefix(args) call.
    /// </summary>
    public readonly string ToolPrefix;
    /// <summary>
    /// Setting this reloads the strength parameter from the per-mode setting and, unless the set is
    /// enforced, resends the brush settings to the renderers.
    /// </summary>
    public readonly AsyncUIPropertyS<EFreeFormingMode> FreeFormingMode;
    /// <summary>
    /// True only when the jaw is neither an antagonist nor pocketed. While the view is visible, it
    /// is pushed into the CanFreeform flag of that jaw's renderers.
    /// </summary>
    public readonly UIPropertyS<bool> CanEditGingivaUJ;
    public readonly UIPropertyS<bool> CanEditGingivaLJ;
    /// <summary>
    /// True when at least one jaw is editable. It feeds the CanFreeform flag of the UF_Gums plane
    /// renderer.
    /// </summary>
    private readonly Property<bool> _canEditGingivas;
    /// <summary>
    /// A jaw is shown only when it is not an antagonist. This also gates the thickness warning and
    /// material info of that jaw.
    /// </summary>
    public readonly UIPropertyS<bool> ShowUpperJaw;
    public readonly UIPropertyS<bool> ShowLowerJaw;

    /// <summary>
    /// Pocketed state as seen by the UI. It needs no antagonist, visible pocketing and the core
    /// pocketed flag, and it is forced false for premanufactured teeth on a MilledLoad base.
    /// </summary>
    public readonly UIPropertyS<bool> PocketedUJ;
    public readonly UIPropertyS<bool> PocketedLJ;
    /// <summary>
    /// Pocketing is shown only in BDS mode and is hidden while a gingiva recording is running.
    /// </summary>
    public readonly UIPropertyS<bool> ShowPocketing;

    /// <summary>
    /// Bound to the material expands only in BDS mode; other modes get plain properties holding
    /// their default value.
    /// </summary>
    public readonly UIPropertyS<bool> ShowThicknessWarningUpperJaw;
    public readonly UIPropertyS<bool> ShowThicknessWarningLowerJaw;

    public readonly UIPropertyS<bool> ShowMaterialInfoUpperJaw;
    public readonly UIPropertyS<bool> ShowMaterialInfoLowerJaw;

    /// <summary>
    /// Always true outside BDS. In BDS, each jaw must either be an antagonist or have a base
    /// configuration other than Undefined and NoSelection. For example, an upper antagonist with a
    /// lower Undefined base gives false, so ReadOnlyMode becomes true.
    /// </summary>
    public readonly Property<bool> FullMode;
    public readonly UIPropertyS<bool> ReadOnlyMode;

    /// <summary>
    /// Defines the scope for applying gingiva templates (both jaws, upper only, or lower only).
    /// </summary>
    public enum EApplyGTScope { Undefined = -1, Both, Lower, Upper }

    /// <summary>
    /// Gets or sets the scope for applying gingiva templates to specific jaws.
    /// </summary>
    public readonly UIPropertyS<EApplyGTScope> ToggleApplyGTScope;

    /// <summary>
    /// True only when neither jaw is an antagonist.
    /// </summary>
    public readonly UIPropertyS<bool> IsDentureForBothJaws;
    /// <summary>
    /// Requires BDS mode and the brand flag, and the brand flag is read only once, in the
    /// constructor.
    /// </summary>
    public readonly UIPropertyS<bool> CanUseGingivaTemplates;
    /// <summary>
    /// True while either recording handle is nonzero. It enables StopGingivaRecordingCmd and hides
    /// pocketing through ShowPocketing.
    /// </summary>
    public readonly UIPropertyS<bool> IsGingivaRecordingActive;
    /// <summary>
    /// Handle of the stored copy of the jaw mesh taken when recording starts, or 0 for none. The
    /// copy is owned here and is freed through DestroyRecordingMesh.
    /// </summary>
    private readonly Property<eDentalObject> _lowerMeshHandleOnRecordStart;
    private readonly Property<eDentalObject> _upperMeshHandleOnRecordStart;

    /// <summary>
    /// Created only in BDS mode. Every later use sits behind a BDS check.
    /// </summary>
    private readonly SetMaterialsExpand _setMaterialsExpandU;
    private readonly SetMaterialsExpand _setMaterialsExpandL;
    /// <summary>
    /// Gets or sets a value indicating whether the upper jaw has an antagonist.
    /// </summary>
    public readonly Property<bool> AntagonistUJ;

    /// <summary>
    /// Gets or sets a value indicating whether the lower jaw has an antagonist.
    /// </summary>
    public readonly Property<bool> AntagonistLJ;

    /// <summary>
    /// Index into GingivaTemplates. An index outside the list makes ApplyGingivaTemplateCmdAsync
    /// return without doing anything.
    /// </summary>
    public readonly UIPropertyS<int> SelectedGingivaTemplateIndex;
    public readonly UIPropertyS<bool> IsApplyButtonEnabled;

    /// <summary>
    /// Handles of input slots 0 and 1. Union drops a handle that appears in both slots.
    /// </summary>
    private IEnumerable<eDentalObject> Gums => ConvertInputSlot(0, ETernary.Yes).Union(ConvertInputSlot(1, ETernary.Yes));

    /// <summary>
    /// Handles of the 3D brushes created from the brush library. They are filled once, and
    /// SendFreeFormingMessageAsync only ever uses the first one.
    /// </summary>
    private readonly List<uint> _brushes = new();
    /// <summary>
    /// Meshes the brush collides with. The set is filled on show and released and emptied on hide,
    /// and extruded meshes may replace their source meshes in it.
    /// </summary>
    private readonly HashSet<eDentalObject> _colliders = new();
    /// <summary>
    /// Extruded meshes created here, so they must be destroyed on hide.
    /// </summary>
    private readonly HashSet<eDentalObject> _extruders = new();
    /// <summary>
    /// One-way bindings from the editability flags to renderer CanFreeform flags. They are disposed
    /// and rebuilt on every visibility change.
    /// </summary>
    private readonly List<PropertyOneWaySetter<bool>> _propagators = new();
    /// <summary>
    /// Copies of the blank meshes with flipped normals. They are kept across shows while their
    /// count matches the number of blanks, and destroyed on hide.
    /// </summary>
    private readonly List<eDentalObject> _invertedColliders = new();

    /// <summary>
    /// Null outside BDS mode. PocketImplAsync dereferences it only after its BDS condition has
    /// passed.
    /// </summary>
    public readonly AdditionalToolsInFFExpand? AdditionalToolsExpand = null;
    public readonly ObservableCollection<GingivaTemplate> GingivaTemplates = new();

    public IRelayCommand StartGingivaRecordingCmd { get; }
    public IRelayCommand StopGingivaRecordingCmd { get; }
    public IRelayCommand ApplyGingivaTemplateCmd { get; }
    public IRelayCommand ManageLPLsCmd { get; }

    public override bool UsesBothJaws => true;
    public override bool DelaySnapshotSaving => true;

    #endregion

    #region Constants

    public const string TagFreeFormingMode = "FreeFormingMode";
    public const string TagLowerJawChangesCount = "LowerJawChangesCount";
    public const string TagLowerJawVertexCount = "LowerJawVertexCount";
    public const string TagUpperJawVertexCount = "UpperJawVertexCount";

    #endregion

    #region Constructors

    /// <summary>
    /// Derived properties are created in dependency order: a value must exist before the next
    /// computed property reads it. For example, IsGingivaRecordingActive is created before
    /// ShowPocketing, which comes before PocketedUJ, which comes before CanEditGingivaUJ.
    /// </summary>
    public FreeFormingViewModel(CtorArgs args) : base(args)
    {
        var theCore = BalticCore.Instance;
        ToolPrefix = DefaultPrefix(args);
        // Shared conditional properties; the computed values below follow them as they change.
        AntagonistUJ = DataManager.Instance.GetConditionalProperty("antagonistupperjaw");
        AntagonistLJ = DataManager.Instance.GetConditionalProperty("antagonistlowerjaw");
        IsDentureForBothJaws = new(
            UID(nameof(IsDentureForBothJaws)),
            UIAutoCompute.Get(
                AntagonistUJ,
                AntagonistLJ,
                (a, b) => !a && !b));

        FullMode = new Property<bool>(
            AutoCompute.Get(
                Resources.AppModeProperty,
                AntagonistUJ,
                theCore.UpperBaseConfiguration,
                AntagonistLJ,
                theCore.LowerBaseConfiguration,
                (appMode, hasUAnt, upperConfig, hasLAnt, lowerConfig)
                    => appMode != EAppMode.BDS ||
                       ((hasUAnt ||
                         upperConfig != EBaseConfiguration.Undefined &&
                         upperConfig != EBaseConfiguration.NoSelection) &&
                        (hasLAnt ||
                         lowerConfig != EBaseConfiguration.Undefined &&
                         lowerConfig != EBaseConfiguration.NoSelection))));

        ReadOnlyMode = new(UID(nameof(ReadOnlyMode)), UIAutoCompute.Get(FullMode, a => !a));

        // Both handles start at 0, which means no recording is active.
        _lowerMeshHandleOnRecordStart = new(new PropertyCA<eDentalObject>(validator: null, defaultValue: 0UL));
        _upperMeshHandleOnRecordStart = new(new PropertyCA<eDentalObject>(validator: null, defaultValue: 0UL));
        IsGingivaRecordingActive = new(UID(nameof(IsGingivaRecordingActive)), UIAutoCompute.Get(_upperMeshHandleOnRecordStart, _lowerMeshHandleOnRecordStart, (a, b) => a != 0 || b != 0));

        ShowPocketing = new(UID(nameof(ShowPocketing)), UIAutoCompute.Get(Resources.AppModeProperty, IsGingivaRecordingActive, (am, rec) => am == EAppMode.BDS && !rec));
        // Example: no antagonist, pocketing shown, core flag set, milled teeth configuration gives
        // true. Premanufactured teeth on a MilledLoad base give false no matter what the other
        // inputs are.
        PocketedUJ = new(UID(nameof(PocketedUJ)), UIAutoCompute.Get(AntagonistUJ, ShowPocketing, theCore.PocketedUpper, theCore.UpperTeethConfiguration, theCore.UpperBaseConfiguration, (a, b, c, d, e) => !a & b & c && !(d == ETeethConfiguration.PremanufacturedTeeth && e == EBaseConfiguration.MilledLoad)));
        PocketedLJ = new(UID(nameof(PocketedLJ)), UIAutoCompute.Get(AntagonistLJ, ShowPocketing, theCore.PocketedLower, theCore.LowerTeethConfiguration, theCore.LowerBaseConfiguration, (a, b, c, d, e) => !a & b & c && !(d == ETeethConfiguration.PremanufacturedTeeth && e == EBaseConfiguration.MilledLoad)));

        // No value is given here; InitializeAsync picks the first scope from the antagonist flags.
        ToggleApplyGTScope = new(UID(nameof(ToggleApplyGTScope)));
        CanEditGingivaUJ = new(UID(nameof(CanEditGingivaUJ)), UIAutoCompute.Get(AntagonistUJ, PocketedUJ, (a, b) => !a && !b));
        CanEditGingivaLJ = new(UID(nameof(CanEditGingivaLJ)), UIAutoCompute.Get(AntagonistLJ, PocketedLJ, (a, b) => !a && !b));

        // A change to either brush parameter resends the full brush settings to every free-forming
        // renderer.
        async Task HandleValueChangedAsync(IValueParameter _) => await SendFreeFormingMessageAsync();
        var settings = SettingsManager.Instance;
        // The Add-mode setting is used at start; the FreeFormingMode callback later swaps in the
        // setting for the current mode.
        var strengthParam = settings.GetNumericParameter(ENumericParameterEnum.FreeForming_Add_Strength, this);
        _strengthParameter = new(DefaultPrefix(args) + TagFreeformingStrength, strengthParam, min: 0, max: 100, value: 10, step: 1);
        _strengthParameter.ValueChangedAsync.Add(HandleValueChangedAsync);
        RegisterParameter(_strengthParameter);

        var brushSizeParam = settings.GetNumericParameter(ENumericParameterEnum.FreeForming_BrushSize, this);
        _brushSizeParameter = new(DefaultPrefix(args) + TagFreeformingRadius, brushSizeParam, min: 0.1f, max: 5, value: 2, step: 0.1f);
        _brushSizeParameter.ValueChangedAsync.Add(HandleValueChangedAsync);
        RegisterParameter(_brushSizeParameter);

        // Gingiva templates are only available for full dentures.
        var areGTEnabledInThisBrand = BrandConfig.GetBrandConfigBooleanValue("Feature_GingivaTemplates");
        CanUseGingivaTemplates = new(UID(nameof(CanUseGingivaTemplates)), UIAutoCompute.Get(Resources.AppModeProperty, a => a == EAppMode.BDS && areGTEnabledInThisBrand));
        // Exposes the template count as an observable value, so adding or removing templates
        // updates IsApplyButtonEnabled.
        var gingivaCollection = new CollectionWatcher<GingivaTemplate>(GingivaTemplates);
        // Example: three templates, scope Upper and an editable upper jaw enable the button. Scope
        // Both with a non-editable lower jaw disables it, as does an empty list.
        IsApplyButtonEnabled = new(UID(nameof(IsApplyButtonEnabled)), UIAutoCompute.Get(
            gingivaCollection.Count,
            ToggleApplyGTScope,
            CanEditGingivaUJ,
            CanEditGingivaLJ,
            (count, s, canUJ, canLJ) => count > 0
                && ((canUJ && canLJ && s == EApplyGTScope.Both) || (canUJ && s == EApplyGTScope.Upper) || (canLJ && s == EApplyGTScope.Lower))));

        SelectedGingivaTemplateIndex = new(UID(nameof(SelectedGingivaTemplateIndex)), 0);
        StartGingivaRecordingCmd = new AsyncRelayCommand(RCCA(nameof(StartGingivaRecordingCmd)), null, StartGingivaRecordingCmdAsync);
        // This command can run only while a recording is active.
        StopGingivaRecordingCmd = new AsyncRelayCommand(RCCA(nameof(StopGingivaRecordingCmd)), new(true, IsGingivaRecordingActive), StopGingivaRecordingCmdAsync);
        ManageLPLsCmd = new RelayCommand(RCCA(nameof(ManageLPLsCmd)), null, ManageLPLsImpl);
        // The value is shown in percent.
        _applyStrengthParameter = new(
            DefaultPrefix(args) + TagGingivaTemplateApplyStrength,
            5,
            200,
            100,
            1) { Unit = Resources.GetString("Unit_PCT") };
        RegisterParameter(_applyStrengthParameter);
        ApplyGingivaTemplateCmd = new AsyncRelayCommand(RCCA(nameof(ApplyGingivaTemplateCmd)), null, ApplyGingivaTemplateCmdAsync);

        #region Mode (Add/Remove)
        executeMessage = nameof(Resources.MessageRemeshShort);
        // Runs when the mode changes: it picks the strength setting for the new mode, falling back
        // to the Add setting. _enforce true, as used by InitializeAsync, skips sending the brush
        // message.
        FreeFormingMode = new(UID(TagFreeFormingMode), new(async (_enforce, _self) =>
        {
            var paramName = FreeFormingMode.Value switch
            {
                EFreeFormingMode.Smooth => ENumericParameterEnum.FreeForming_Smooth_Strength,
                EFreeFormingMode.Remove => ENumericParameterEnum.FreeForming_Remove_Strength,
                EFreeFormingMode.Flatten => ENumericParameterEnum.FreeForming_Flatten_Strength,
                _ => ENumericParameterEnum.FreeForming_Add_Strength,
            };
            await _strengthParameter.UpdateFromParameterAsync(settings.GetNumericParameter(paramName, this));
            if (!_enforce) await SendFreeFormingMessageAsync();
        }));
        #endregion

        // Used only for the plane renderer, which serves both jaws.
        _canEditGingivas = new(AutoCompute.Get(CanEditGingivaLJ, CanEditGingivaUJ, (a, b) => a || b));

        ShowUpperJaw = new(UID(nameof(ShowUpperJaw)), UIAutoCompute.Get(AntagonistUJ, a => !a));
        ShowLowerJaw = new(UID(nameof(ShowLowerJaw)), UIAutoCompute.Get(AntagonistLJ, a => !a));

        // The app mode is read once here. The expands and bindings chosen now stay for the
        // lifetime of this view model.
        switch (Resources.AppModeProperty.Value)
        {
            case EAppMode.BDS:
                AdditionalToolsExpand = new(this);
                Expands.Add(AdditionalToolsExpand);
                VisibleExpands.UIAdd(AdditionalToolsExpand);
                _setMaterialsExpandU = new(this, true); Expands.Add(_setMaterialsExpandU);
                _setMaterialsExpandL = new(this, false); Expands.Add(_setMaterialsExpandL);

                // Each warning needs the jaw to be shown and its material expand to report a
                // warning.
                ShowThicknessWarningUpperJaw = new(UID(nameof(ShowThicknessWarningUpperJaw)), UIAutoCompute.Get(ShowUpperJaw, _setMaterialsExpandU.ShowThicknessWarning, (a, b) => a & b));
                ShowThicknessWarningLowerJaw = new(UID(nameof(ShowThicknessWarningLowerJaw)), UIAutoCompute.Get(ShowLowerJaw, _setMaterialsExpandL.ShowThicknessWarning, (a, b) => a & b));
                ShowMaterialInfoUpperJaw = new(UID(nameof(ShowMaterialInfoUpperJaw)), UIAutoCompute.Get(ShowUpperJaw, _setMaterialsExpandU.ShowMaterialInfo, (a, b) => a & b));
                ShowMaterialInfoLowerJaw = new(UID(nameof(ShowMaterialInfoLowerJaw)), UIAutoCompute.Get(ShowLowerJaw, _setMaterialsExpandL.ShowMaterialInfo, (a, b) => a & b));
                break;

            default:
                ShowThicknessWarningUpperJaw = new(UID(nameof(ShowThicknessWarningUpperJaw)));
                ShowThicknessWarningLowerJaw = new(UID(nameof(ShowThicknessWarningLowerJaw)));
                ShowMaterialInfoUpperJaw = new(UID(nameof(ShowMaterialInfoUpperJaw)));
                ShowMaterialInfoLowerJaw = new(UID(nameof(ShowMaterialInfoLowerJaw)));
                break;
        }

        // Each condition holds only while the material info of its jaw is hidden.
        Property<bool> contextCondU = new(AutoCompute.Get(ShowMaterialInfoUpperJaw, a => !a));
        Property<bool> contextCondL = new(AutoCompute.Get(ShowMaterialInfoLowerJaw, a => !a));
        AddCondition(contextCondU);
        AddCondition(contextCondL);
    }
    #endregion

    #region Logic

    /// <summary>
    /// After the base reset, the front view is preferred for this tool.
    /// </summary>
    public override void ResetToStandardView()
    {
        base.ResetToStandardView();
        PreferredView = D3DApp.EViewProjection.FrontView;
    }

    /// <summary>
    /// Brushes are loaded before the mode is set, because SendFreeFormingMessageAsync reads the
    /// first brush. Setting the mode enforced only loads the strength; the renderer message is sent
    /// when the view becomes visible.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await LoadBrushesAsync();
        await LoadGingivaTemplatesAsync();

        await App.Current.D3DMain.RefreshStylesOfAsync(new[] { eToolObject.UF_Gums });

        await FreeFormingMode.SetAsync(EFreeFormingMode.Add, true);
        // Example: no antagonists gives Both; an upper antagonist gives Lower; otherwise only the
        // lower jaw is an antagonist and the scope is Upper.
        ToggleApplyGTScope.Set(
            !AntagonistUJ.Value && !AntagonistLJ.Value ? EApplyGTScope.Both :
                AntagonistUJ.Value ? EApplyGTScope.Lower : EApplyGTScope.Upper);
    }

    private async Task LoadBrushesAsync()
    {
        // Brushes are skipped during a stateless core restore and are never loaded twice.
        if (HistoryManager.Instance.IsStateLessCoreRestore || _brushes.Count != 0) return;
        var brushLib = await LibraryReader.LoadFromXmlAsync<FreeFormingBrushes>("FreeFormingBrushes", "Dental.Libraries.Common");
        foreach (var item in brushLib.BrushList)
        {
            // A brush whose creation yields no handle is skipped, so the list may hold fewer
            // brushes than the library.
            uint? handle = await Tools.Tools.Create3DBrush(item.Profile.Values).WaitUntilFinishedAndGetResult(); if (handle == null) continue;
            _brushes.Add((uint)handle);
        }
    }

    /// <summary>
    /// Pending renderer edits are finalized before the base class tears down the visualization.
    /// </summary>
    public override async Task UninitializeAsync(bool cleanupVisualization)
    {
        if (cleanupVisualization)
        {
            await EnsureFinalizationAsync();
        }
        await base.UninitializeAsync(cleanupVisualization);
    }

    /// <summary>
    /// Finalizes edits in every gum-and-teeth renderer of slots 0 and 1, one after another. Objects
    /// without such a renderer are skipped.
    /// </summary>
    private async Task EnsureFinalizationAsync()
    {
        for (int slot = 0; slot <= 1; ++slot)
        {
            var slotContent = ConvertInputSlot(slot, ETernary.Yes);
            foreach (eDentalObject o in slotContent)
            {
                var r = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(o);
                if (r is null) continue;
                await r.FinalizeOperationsAsync();
            }
        }
    }

    /// <summary>
    /// Slots 0 to 3 are visible, and only 0 and 1 can be grabbed. Slot 4 is hidden when the lower
    /// jaw is an antagonist and slot 5 when the upper is. Slots 6 and 7 are invisible, 8 and 9 are
    /// visible, and any other slot gets null.
    /// </summary>
    public override Style? GetRefinedStyle(int slot, eDentalObject o)
    {
        return slot switch
        {
            0 or 1 or 2 or 3 => new Style(true) { CanGrab = slot == 0 || slot == 1 },
            4 => new Style(!DataManager.Instance.GetConditionValue("antagonistlowerjaw")) { CanGrab = false },
            5 => new Style(!DataManager.Instance.GetConditionValue("antagonistupperjaw")) { CanGrab = false },
            6 or 7 => Style.Invisible,
            8 or 9 => Style.Visible,
            _ => null,
        };
    }

    /// <summary>
    /// The listed tool objects get a default style; all others fall back to the base class.
    /// </summary>
    public override Style? GetRefinedStyle(eToolObject o)
    {
        return o switch
        {
            eToolObject.UF_Gums or
            eToolObject.UF_Crowns_UJ or
            eToolObject.UF_Extrusion_Arch or
            eToolObject.UF_Crowns_LJ => new Style(),
            _ => base.GetRefinedStyle(o),
        };
    }

    /// <summary>
    /// Any recording in progress is dropped on every show or hide, so a recording never spans a
    /// visibility change.
    /// </summary>
    public override async Task OnVisibilityChanged(bool show)
    {
        ClearRecordingMeshResources();
        if (show)
        {
            // The printing library is loaded at most once, on the first show.
            await PrintingWTDLPL.Instance.LoadOnceAsync();
        }

        if (Resources.AppModeProperty.Value == EAppMode.BDS)
        {
            if (show)
            {
                if (!AntagonistUJ.Value) await VisibleExpands.UIAddAsync(_setMaterialsExpandU);
                if (!AntagonistLJ.Value) await VisibleExpands.UIAddAsync(_setMaterialsExpandL);
            }
            else
            {
                // Both material expands are removed on hide and added back on show only for
                // non-antagonist jaws.
                await VisibleExpands.UIRemoveAllAsync((e, _, __) => ReferenceEquals(e, _setMaterialsExpandU) || ReferenceEquals(e, _setMaterialsExpandL), false);
            }
        }

        // Collider setup is skipped during a stateless core restore.
        if (!HistoryManager.Instance.IsStateLessCoreRestore)
        {
            // Blanks come from slots 6 and 7. GNA mode uses slots 4 and 5 directly, while other
            // modes collide with inverted copies of the blanks.
            var blanks = ConvertInputSlot(6, ETernary.Yes).Union(ConvertInputSlot(7, ETernary.Yes)).ToArray();
            bool gna = Resources.AppModeProperty.Value == EAppMode.GNA;
            if (gna)
            {
                blanks = ConvertInputSlot(4, ETernary.Yes).Union(ConvertInputSlot(5, ETernary.Yes)).ToArray();
            }

            if (show)
            {
                if (!gna)
                {
                    // The copies are rebuilt only when their count differs from the number of
                    // blanks. For example, two blanks with two stored copies reuse them.
                    if (_invertedColliders.Count != blanks.Length)
                    {
                        await CoreTools.Destroy(_invertedColliders).WaitUntilFinishedAndReportStatusEx();
                        _invertedColliders.Clear();
                        foreach (var blank in blanks)
                        {
                            // The copy is stored under the upper or lower UMesh handle with the
                            // Store flag. A failed copy is skipped, so the count stays short and
                            // forces a rebuild on the next show.
                            var invertedBlank = await CoreTools.CreateCopyAsync((blank.IsUpper() ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh) | eDentalObject.Store, blank);
                            if (invertedBlank.IsNull()) continue;
                            await CoreTools.FlipNormals([invertedBlank], true).WaitUntilFinished();
                            _invertedColliders.Add(invertedBlank);
                        }
                    }
                    // From here on, the inverted copies stand in for the blanks as colliders.
                    blanks = _invertedColliders.ToArray();
                }

                // Colliders are the meshes of slots 2 and 3 plus the blanks. UnionWith adds to
                // whatever the set already holds.
                _colliders.UnionWith(ConvertInputSlot(2, ETernary.Yes).Union(ConvertInputSlot(3, ETernary.Yes)).Union(blanks));

                // For a functional impression, impression and tray meshes are replaced by extruded
                // versions, except those of an antagonist jaw.
                if (DataManager.Instance.FunctionalImpression)
                {
                    var upgrade2Extruders = _colliders
                        .Where(p => p.HasIndexType(eDentalObject.IndexType_Impression) || p.HasIndexType(eDentalObject.IndexType_Tray))
                        .ToList();
                    bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
                    bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");
                    if (isLowerJawAntagonist) upgrade2Extruders.RemoveAll(p => p.IsLower());
                    if (isUpperJawAntagonist) upgrade2Extruders.RemoveAll(p => p.IsUpper());

                    foreach (var o in upgrade2Extruders)
                    {
                        // A failed extrusion turns into a default handle, which IsNull then
                        // detects.
                        var extruded = (await CoreTools.ExtrudeMesh(o, 0.7f, 16f, 16u).WaitUntilFinishedAndGetResult()).GetValueOrDefault();
                        if (extruded.IsNull())
                        {
                            RunningLog.Instance.WriteLine("{0} *** Failed to extruded the mesh {1}", nameof(OnVisibilityChanged), o);
                        }
                        else
                        {
                            // The extruded mesh gets a display source. It replaces its source in
                            // the collider set and is tracked in _extruders so that hiding
                            // destroys it.
                            StateMachine.Instance.SetSourceOfHandleNoBlock(extruded, Resources.GetString("Object_ExtrudedFrom", o.DisplayName()));
                            _colliders.Remove(o);
                            _colliders.Add(extruded);
                            _extruders.Add(extruded);
                        }
                    }
                }

                // Each collider is requested on its own call, and all requests are awaited
                // together.
                await _colliders.Select(c => CoreTools.RequestCollideableMeshes([c], CollisionCellsize, 0f).WaitUntilFinished()).WhenAllNonNull();
            }
            else
            {
                // Collidable meshes are released before the extruded and inverted copies are
                // destroyed, and both lists are emptied.
                await CoreTools.ReleaseCollideableMeshes(_colliders.ToArray()).WaitUntilFinished();
                _colliders.Clear();
                await CoreTools.Destroy(_extruders.ToArray()).WaitUntilFinished();
                _extruders.Clear();
                await CoreTools.Destroy(_invertedColliders).WaitUntilFinishedAndReportStatusEx();
                _invertedColliders.Clear();
            }
        }

        // Subscribing to the static finished-editing event is matched by the removal on hide;
        // without it, edits would not create history items.
        if (show)
        {
            DentalGumAndTeethRenderer.FinishedEditingMeshAsync.Add(CallbackAsync);
            await SendFreeFormingMessageAsync();
        }
        else
        {
            DentalGumAndTeethRenderer.FinishedEditingMeshAsync.Remove(CallbackAsync);
        }

        // Old bindings are disposed on every change, so a second show does not bind twice.
        foreach (var propagator in _propagators)
        {
            propagator.Dispose();
        }
        _propagators.Clear();

        // On show, each renderer's CanFreeform follows its jaw's editability flag; on hide it is
        // forced false.
        for (int slot = 0; slot <= 1; ++slot)
        {
            var slotContent = ConvertInputSlot(slot, ETernary.Yes);
            foreach (eDentalObject o in slotContent)
            {
                var r = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(o);
                if (r is null) continue;
                if (show)
                {
                    // Upper objects follow CanEditGingivaUJ and lower objects follow
                    // CanEditGingivaLJ.
                    _propagators.Add(new PropertyOneWaySetter<bool>(o.IsUpper() ? CanEditGingivaUJ : CanEditGingivaLJ, r.CanFreeform));
                }
                else
                {
                    r.CanFreeform.Set(false);
                }
            }
        }

        // The UF_Gums plane renderer is editable when either jaw is.
        var planeRenderer = App.Current.D3DMain.GetRenderer<FreeFormingPlaneRenderer>(eToolObject.UF_Gums);
        if (planeRenderer is not null)
        {
            if (show)
            {
                _propagators.Add(new PropertyOneWaySetter<bool>(_canEditGingivas, planeRenderer.CanFreeform));
            }
            else
            {
                planeRenderer.CanFreeform.Set(false);
            }
        }

        // Existing pocket info marks both jaws as pocketed. That turns off gingiva editing and
        // makes PocketImplAsync return early.
        if (show && BalticCore.Instance.GetOldPocketsInfo() != null)
        {
            BalticCore.Instance.PocketedLower.Set(true);
            BalticCore.Instance.PocketedUpper.Set(true);
        }

        // Each jaw preselects its prosthetic gingiva material, falling back to the jaw material
        // when that is empty, and its prosthetic tooth material.
        if (Resources.AppModeProperty.Value == EAppMode.BDS && show)
        {
            var dataManager = DataManager.Instance;
            string gingivaMaterialU = dataManager.GetData(EDataManagerDataType.MaterialProstheticGingiva_UpperJaw);
            string jawMaterialU = dataManager.GetData(EDataManagerDataType.Material_UpperJaw);
            await _setMaterialsExpandU.SelectMaterialAsync(string.IsNullOrEmpty(gingivaMaterialU) ? jawMaterialU : gingivaMaterialU);
            await _setMaterialsExpandU.SelectMaterial2Async(dataManager.GetData(EDataManagerDataType.MaterialProstheticTooth_UpperJaw));

            string gingivaMaterialL = dataManager.GetData(EDataManagerDataType.MaterialProstheticGingiva_LowerJaw);
            string jawMaterialL = dataManager.GetData(EDataManagerDataType.Material_LowerJaw);
            await _setMaterialsExpandL.SelectMaterialAsync(string.IsNullOrEmpty(gingivaMaterialL) ? jawMaterialL : gingivaMaterialL);
            await _setMaterialsExpandL.SelectMaterial2Async(dataManager.GetData(EDataManagerDataType.MaterialProstheticTooth_LowerJaw));
        }

        // The base class runs last, after all tool resources are in place.
        await base.OnVisibilityChanged(show);
    }

    /// <summary>
    /// Renderer edits are finalized first, so that cleaning works on the final meshes. Pocketing
    /// runs only when cleaning succeeded, and its results do not change success. Postprocessing
    /// decides the final result.
    /// </summary>
    protected override async Task<bool> ExecuteCoreAsync()
    {
        await EnsureFinalizationAsync();
        ClearRecordingMeshResources();
        bool success = await CoreTools.CleanMeshes(Gums, false).WaitUntilFinishedAndReportStatus();
        await Teeth.CombineFixedTeethIntoTeethmasterAsync();
        if (success)
        {
            await PocketImplAsync(0);
            await PocketImplAsync(1);
        }
        if (success)
        {
            success &= await PostprocessAsync();
        }
        return success;
    }

    /// <summary>
    /// Ctrl is checked first, so Ctrl with Shift changes strength. Returning true marks the wheel
    /// event as handled.
    /// </summary>
    public override bool ProcessMouseWheel(int delta, bool ctrl, bool shift, bool alt)
    {
        if (ctrl)
        {
            _strengthParameter.ProcessMouseWheel(delta);
            return true;
        }
        if (shift)
        {
            _brushSizeParameter.ProcessMouseWheel(delta);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keys 1 to 4 switch the mode without awaiting, and the key still goes on to the base class.
    /// </summary>
    public override bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        switch (key)
        {
            case VirtualKey.Number1: _ = FreeFormingMode.SetAsync(EFreeFormingMode.Add); break;
            case VirtualKey.Number2: _ = FreeFormingMode.SetAsync(EFreeFormingMode.Remove); break;
            case VirtualKey.Number3: _ = FreeFormingMode.SetAsync(EFreeFormingMode.Smooth); break;
            case VirtualKey.Number4: _ = FreeFormingMode.SetAsync(EFreeFormingMode.Flatten); break;
        }
        return base.ProcessKeyDown(key, ctrl, shift, alt);
    }

    /// <summary>
    /// Templates are reloaded after settings, so library changes made there appear in the list.
    /// </summary>
    public override async Task OnReactivatingAfterSettingsAsync()
    {
        await base.OnReactivatingAfterSettingsAsync();
        await LoadGingivaTemplatesAsync();
    }

    #endregion

    #region Gum morphing

    /// <summary>
    /// Opens the local cache page inside the settings page.
    /// </summary>
    private void ManageLPLsImpl()
    {
        AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
        SettingsPage.NavigateTo<SettingsLocalCachePage>();
    }

    #region Edit Gum Template
    #region Obtain preview > CaptureGingivaTemplateAsync
    /// <summary>
    /// Runs the native template creation on a parallel task from the teeth mesh, the copy taken at
    /// recording start and the current gum mesh. A failed call leaves image null, so the result is
    /// null.
    /// </summary>
    private async Task<(SoftwareImagePNG image, float amplitude)?> CaptureGingivaTemplateAsync(eDentalObject teethH, eDentalObject base0H, eDentalObject base1H)
    {
        SoftwareImagePNG? image = null;
        float amplitude = 0;
        await new DispatchedParallelTask(t =>
        {
            if (!t.FailTaskIf(Core3D_WinRT.API.createGingivaTemplate((ulong)teethH, (ulong)base0H, (ulong)base1H, out var bytes, out int width, out int height, out amplitude), nameof(Core3D_WinRT.API.createGingivaTemplate))) { return; }
            image = new(bytes, width, height);
        }).WaitUntilFinished();
        return image != null ? (image, amplitude) : null;
    }
    #endregion

    #region Capture image > CaptureFrontalPreviewAsync | CaptureLateralPreviewAsync | CaptureScreenshotAsync
    /// <summary>
    /// The lateral view adds a rotation of minus 30 degrees (π/6) about Y to the frontal view.
    /// </summary>
    private async Task<bool> CaptureFrontalPreviewAsync(LTSFolder folder, string fileName) => await CaptureScreenshotAsync(folder, fileName, null);
    private async Task<bool> CaptureLateralPreviewAsync(LTSFolder folder, string fileName) => await CaptureScreenshotAsync(folder, fileName, Matrix4x4.CreateRotationY(-(float)Math.PI / 6));
    private async Task<bool> CaptureScreenshotAsync(LTSFolder folder, string fileName, Matrix4x4? shift)
    {
        // The base view rotates minus 90 degrees about Y and then minus 90 degrees about Z.
        var viewMatrix = Matrix4x4.CreateRotationY(-(float)Math.PI / 2) * Matrix4x4.CreateRotationZ(-(float)Math.PI / 2);
        if (shift is Matrix4x4 m) { viewMatrix = viewMatrix * m; }
        // Renders a 4096 by 4096 image of only the gum and teeth renderers of both jaws into the
        // given folder and file.
        var settings = new D3DApplicationBase.ScreenshotSettings
        {
            Width = 4096,
            Height = 4096,
            View = viewMatrix,
            AdjustView = true,
            OnlyRenderers = {
                App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.UF_Gums_UJ),
                App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.UF_Teeth_UJ),
                App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.UF_Gums_LJ),
                App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.UF_Teeth_LJ)
            },
            AutoStyleRenderers = true,
            Destination = folder,
            FileName = fileName
        };


        // The vertex arrays of slots 0 and 1 are cloned so they can be put back after all vertices
        // are painted white for the capture.
        var renderers = new List<DentalGumAndTeethRenderer>
        {
            App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(0)),
            App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(1))
        };

        var copyVertices = renderers
            .Select(x => (Vertex[])x.ExtVertices.Clone())
            .ToList();

        foreach (var renderer in renderers)
        {
            for (int i = 0; i < renderer.ExtVertices.Length; ++i)
            {
                renderer.ExtVertices[i].Color = new Color(red: 255, green: 255, blue: 255);
            }
            // The buffer is refreshed so that the white vertices are what the screenshot renders.
            renderer.UpdateVertexBuffer();
        }

        var target = App.Current.D3DMain;
        // Screenshots are saved only after a successful capture. The vertex colors are restored
        // either way.
        bool success = await target.CaptureScreenshotsAsync(new[] { settings });
        if (success)
        {
            await target.SaveScreenshotsAsync();
        }

        for (int i = 0; i < renderers.Count; ++i)
        {
            var renderer = renderers[i];
            renderer.ExtVertices = copyVertices[i];
            renderer.UpdateVertexBuffer();
        }

        return success;
    }
    #endregion

    #region Load user saved template > LoadGingivaTemplatesAsync
    /// <summary>
    /// Loads asynchronously gingiva templates from available libraries
    /// </summary>
    private async Task LoadGingivaTemplatesAsync()
    {
        // The busy message stays up until the method returns.
        using var busyRegion = new BusyMessage.RegionByResource(nameof(Resources.Message_GingivaTemplates_Load));
        var library = GingivaTemplatesLPL.Instance;
        await library.LoadOnceAsync();
        // Templates are ordered by DisplayName. The first one is selected when any exist.
        var sortedTemplates = library.Items.OrderBy(i => i.DisplayName);

        await GingivaTemplates.UIAddRangeAsync(sortedTemplates, true);
        if (GingivaTemplates.Any()) SelectedGingivaTemplateIndex.Set(0);
    }
    #endregion

    #region Apply template on PM > ApplyGingivaTemplateCmdAsync
    /// <summary>
    /// Applies a gingiva template based on select template.
    /// </summary>
    private async Task ApplyGingivaTemplateCmdAsync()
    {
        // ElementAtOrDefault gives null for a negative or too-large index, and the method then
        // returns.
        var template = GingivaTemplates.ElementAtOrDefault(SelectedGingivaTemplateIndex.Value);
        if (template is null) return;

        // Example: 150 percent gives a factor of 1.5. A template magnitude of 0.8 then reaches the
        // native call as 1.2.
        float magnitudeFactor = _applyStrengthParameter.Value / 100f;
        if (magnitudeFactor <= 0) throw new InvalidOperationException("Magnitude factor cannot be zero or less");

        var lowerGingivaH = GetInputSlotItem(0);
        var upperGingivaH = GetInputSlotItem(1);
        var libraryFolder = template.LibraryFolder;

        List<Task> tasks = [];

        // Reads the heightmap from the template's library folder and applies it with the native
        // call on a parallel task. Only the gum mesh is declared read-write.
        async Task ApplyHeightmapAsync(string heightmapFileName, float magnitude, eDentalObject teethH, eDentalObject baseH)
        {
            var texture = await DataStorage.ReadBinaryFileAsync(libraryFolder, heightmapFileName);
            await new DispatchedParallelTask(t => { t.FailTaskIf(Core3D_WinRT.API.applyGingivaTemplate((ulong)teethH, texture, magnitudeFactor * magnitude, (ulong)baseH), nameof(Core3D_WinRT.API.applyGingivaTemplate)); },
                inputsRW: [baseH]
            ).WaitUntilFinished();
        }

        var scopeOption = ToggleApplyGTScope.Value;
        bool isLJInScope = scopeOption is EApplyGTScope.Both or EApplyGTScope.Lower;
        bool isUJInScope = scopeOption is EApplyGTScope.Both or EApplyGTScope.Upper;
        using (new BusyMessage.RegionByResource(nameof(Resources.Message_GingivaTemplates_Apply)))
        {
            // A jaw is processed only when it is editable, its template magnitude is nonzero and
            // it is in scope. Both jaws run at the same time.
            if (CanEditGingivaLJ.Value && template.LowerMagnitude != 0 && isLJInScope) tasks.Add(ApplyHeightmapAsync(template.LowerHeightmap, template.LowerMagnitude, eDentalObject.UF_Teeth_LJ, lowerGingivaH));
            if (CanEditGingivaUJ.Value && template.UpperMagnitude != 0 && isUJInScope) tasks.Add(ApplyHeightmapAsync(template.UpperHeightmap, template.UpperMagnitude, eDentalObject.UF_Teeth_UJ, upperGingivaH));

            // Returning inside the using block closes the busy message and skips the history
            // entry.
            if (!tasks.Any()) return;
            await Task.WhenAll(tasks);
        }

        // Passing an id makes SaveHistoryAsync use it as the resource key instead of deriving one
        // from a message.
        await SaveHistoryAsync(null, nameof(Resources.HistoryItem_ApplyGingivaTemplate));

    }
    #endregion

    #region Strating recording over mesh > StartGingivaRecordingCmdAsync
    /// <summary>
    /// Starts recording a gingiva template.
    /// </summary>
    private async Task StartGingivaRecordingCmdAsync()
    {
        // Stored copies of the current gum meshes. A nonzero handle marks the recording as active.
        _lowerMeshHandleOnRecordStart.Set(await CoreTools.CreateCopyAsync(eDentalObject.Store, GetInputSlotItem(0)));
        _upperMeshHandleOnRecordStart.Set(await CoreTools.CreateCopyAsync(eDentalObject.Store, GetInputSlotItem(1)));
    }
    #endregion

    #region Stoping recording and export > StopGingivaRecordingCmdAsync | ClearRecordingMeshResources | ExportGingivaTemplateToPackage | GetTemporalFolder | ExportGingivaTemplateToFolder | CaptureGingivaTemplateAsync | CaptureFrontalPreviewAsync | CaptureLateralPreviewAsync | CaptureScreenshotAsync
    /// <summary>
    /// Stop recording a gingiva template.
    /// </summary>
    private async Task StopGingivaRecordingCmdAsync()
    {
        // Cancelling the file picker skips the export, but the recording is still cleared below.
        LTSFile? package = await DataStorage.PickSaveFileAsync(new DialogID(0), [new FileTypeChoice { Caption = Resources.GetString(nameof(Resources.Package_FF)), FileTypes = { ".ziplib" } }]);
        if (package != null)
        {
            using (new BusyMessage.RegionByResource(nameof(Resources.Message_GingivaTemplates_Export)))
            {
                await ExportGingivaTemplateToPackage(package);
            }
        }

        ClearRecordingMeshResources();
    }

    private void ClearRecordingMeshResources()
    {
        DestroyRecordingMesh(_lowerMeshHandleOnRecordStart);
        DestroyRecordingMesh(_upperMeshHandleOnRecordStart);
    }

    /// <summary>
    /// Builds temp/guid/LibraryName/displayName, holding the heightmaps, previews, version.json and
    /// config.xml. It zips the whole temp folder to the chosen file and then deletes it. Without a
    /// temp folder it returns silently; a failed template export throws.
    /// </summary>
    private async Task ExportGingivaTemplateToPackage(LTSFile package)
    {
        // Create temporal local folder
        var temporalFolder = await GetTemporalFolder();
        if (temporalFolder is null) return;

        // Create main folder inside temporal folder
        var templateFolder = await temporalFolder.CreateFolderAsync(GingivaTemplatesLPL.Instance.LibraryName, CreationCollisionOption.OpenIfExists);
        string displayName = package.DisplayName;
        templateFolder = await templateFolder.CreateFolderAsync(displayName, CreationCollisionOption.OpenIfExists);

        // Export gingiva template
        var gingivaTemplate = await ExportGingivaTemplateToFolder(templateFolder, displayName);
        if (gingivaTemplate == null)
        {
            throw new InvalidOperationException("The gingiva template could not be exported.");
        }

        // Build package version
        var version = Windows.ApplicationModel.Package.Current.Id.Version;
        LPLHeader packageHeader = new()
        {
            DisplayName = displayName,
            Modes = "BDS",
            Major = version.Major,
            Minor = version.Minor,
            Build = version.Build,
            Revision = version.Revision
        };
        _ = await DataStorage.WriteFileAsync(templateFolder, "version.json", JsonConvert.SerializeObject(packageHeader));

        // Create config file next to the template files and version.json
        var config = new GingivaTemplates();
        config.AllItems.Add(gingivaTemplate);
        await LibraryReader.SaveDataIntoFile(templateFolder, "config.xml", config);

        // Zip to output file
        await temporalFolder.ZipAsync(package.Path);

        // Remove temporal folder
        await temporalFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
    }

    /// <summary>
    /// A new GUID name gives each export its own subfolder; null means no temporary folder is
    /// available.
    /// </summary>
    private static async Task<LTSFolder?> GetTemporalFolder()
    {
        var folder = await DataStorage.TemporaryFolder.GetLTSAsync();
        if (folder is null) return null;
        return await folder.CreateFolderAsync(Guid.NewGuid().ToString(), CreationCollisionOption.OpenIfExists);
    }

    /// <summary>
    /// Needs both recordings. Lower pairs slot 4 teeth with the lower copy and current slot 0;
    /// upper pairs slot 5 with the upper copy and slot 1. Any failed step returns null.
    /// </summary>
    private async Task<GingivaTemplate?> ExportGingivaTemplateToFolder(LTSFolder folder, string displayName)
    {
        if (_lowerMeshHandleOnRecordStart.Value == 0 || _upperMeshHandleOnRecordStart.Value == 0) return null;
        var lowerPreview = await CaptureGingivaTemplateAsync(
            GetInputSlotItem(4),
            _lowerMeshHandleOnRecordStart.Value,
            GetInputSlotItem(0));
        if (lowerPreview is null) return null;
        var upperPreview = await CaptureGingivaTemplateAsync(
            GetInputSlotItem(5),
            _upperMeshHandleOnRecordStart.Value,
            GetInputSlotItem(1));
        if (upperPreview is null) return null;

        const string frontalPreviewName = "preview-frontal.png";
        const string lateralPreviewName = "preview-lateral.png";
        const string upperHeightmapName = "heightmap-upper.png";
        const string lowerHeightmapName = "heightmap-lower.png";

        var screenshotResult = await CaptureFrontalPreviewAsync(folder, frontalPreviewName);
        if (!screenshotResult) return null;
        screenshotResult = await CaptureLateralPreviewAsync(folder, lateralPreviewName);
        if (!screenshotResult) return null;

        // Heightmaps are written only after both previews succeeded, under the file names
        // referenced by the returned template.
        _ = await DataStorage.WriteFileAsync(folder, lowerHeightmapName, lowerPreview.Value.image.Data);
        _ = await DataStorage.WriteFileAsync(folder, upperHeightmapName, upperPreview.Value.image.Data);
        // The SolbeNorize and SolbeNorhape values of the core are stored with the template.
        var b = BalticCore.Instance;
        return new()
        {
            DisplayName = displayName,
            FrontalPreview = frontalPreviewName,
            LateralPreview = lateralPreviewName,
            UpperHeightmap = upperHeightmapName,
            LowerHeightmap = lowerHeightmapName,
            LowerMagnitude = lowerPreview.Value.amplitude,
            UpperMagnitude = upperPreview.Value.amplitude,
            SolbeNorizeL = b.SolbeNorizeL.Value,
            SolbeNorizeU = b.SolbeNorizeU.Value,
            SolbeNorhape = b.SolbeNorhape.Value
        };
    }

    #endregion

    #endregion

    #region 2nd: AdditionalTools

    #region Remesh Lower and Upper Jaw

    /// <summary>
    /// Slot 1 is labelled as the upper jaw and any other slot as the lower jaw. Edits are
    /// finalized, the mesh is cleaned and then remeshed, and a history item is added only if both
    /// succeed.
    /// </summary>
    public async Task RemeshImplAsync(int slot)
    {
        var side = slot == 1 ? Resources.GetString(nameof(Resources.UpperJawShort)) : Resources.GetString(nameof(Resources.LowerJawShort));
        using (new BusyMessage.RegionByResource(nameof(Resources.MessageRemesh), side))
        {
            var dst = GetInputSlotItem(slot);

            var r = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(dst);
            if (r is not null) await r.FinalizeOperationsAsync();

            bool success = await CoreTools.CleanMeshes([dst], false).WaitUntilFinishedAndReportStatus();
            if (success) success = await Tools.Tools.Remesh(dst).WaitUntilFinishedAndReportStatus();
            if (success)
            {
                var values = new List<string> { side };
                var resourceKey = $"HistoryItem_Remesh";
                var resourceValue = resourceKey.FormatResourceStringWithValues(values: values);
                await HistoryManager.AddHistoryItemAsync(this, resourceValue, null, true);
            }
        }
    }

    #endregion

    #region Create a pocket > PocketImplAsync
    /// <summary>
    /// Returns true when the slot is empty, already pocketed, or pocketing does not apply. It
    /// returns false after showing a dialog when pocket creation fails.
    /// </summary>
    public async Task<bool> PocketImplAsync(int slot)
    {
        var dst = GetInputSlotItem(slot);
        if (dst == 0) return true;

        var r = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(dst);
        if (r is not null) await r.FinalizeOperationsAsync();

        var core = BalticCore.Instance;
        if (dst.IsUpper())
        {
            if (core.PocketedUpper.Value) return true;

            // Pocket info is reset before deciding whether pocketing applies.
            core.PocketsUpper.Set(new());

            // Pockets are built only with no antagonist, BDS mode and a base configuration that is
            // neither Undefined nor NoSelection. Otherwise the jaw is just marked pocketed; for
            // example, NoSelection returns true at once.
            if (!(
                !AntagonistUJ.Value &&
                Resources.AppModeProperty.Value == EAppMode.BDS &&
                core.UpperBaseConfiguration.Value != EBaseConfiguration.Undefined) ||
                core.UpperBaseConfiguration.Value == EBaseConfiguration.NoSelection)
            {
                core.PocketedUpper.Set(true);
                return true;
            }

            // The current mesh is copied into the target mesh handle before pockets are cut.
            await CoreTools.Copy([dst], [eDentalObject.TargetMeshUJ], true).WaitUntilFinished();
        }
        if (dst.IsLower())
        {
            if (core.PocketedLower.Value) return true;

            core.PocketsLower.Set(new());

            if (!(
                !AntagonistLJ.Value &&
                Resources.AppModeProperty.Value == EAppMode.BDS &&
                core.LowerBaseConfiguration.Value != EBaseConfiguration.Undefined) ||
                core.LowerBaseConfiguration.Value == EBaseConfiguration.NoSelection)
            {
                core.PocketedLower.Set(true);
                return true;
            }

            await CoreTools.Copy([dst], [eDentalObject.TargetMeshLJ], true).WaitUntilFinished();
        }

        // This point is reached only in BDS mode, where AdditionalToolsExpand exists.
        float offset = dst.IsUpper() ? AdditionalToolsExpand!.TeethRemovalOffsetParameterU.Value :
                                       AdditionalToolsExpand!.TeethRemovalOffsetParameterL.Value;

        using (new BusyMessage.RegionByResource(nameof(Resources.MessagePocketCreation)))
        {
            // Pockets use the retained teeth that exist, but when the teeth configuration is not
            // premanufactured, the jaw's template tooth is used instead.
            eDentalObject[] srcs = [];
            if (dst.IsUpper())
            {
                srcs = core.UpperRetainedTeeth.Where(o => o.ExistsInSm()).ToArray();
                if (core.UpperTeethConfiguration.Value != ETeethConfiguration.PremanufacturedTeeth)
                {
                    srcs = [eDentalObject.UF_PM_Template_Tooth_UJ];
                }
            }
            if (dst.IsLower())
            {
                srcs = core.LowerRetainedTeeth.Where(o => o.ExistsInSm()).ToArray();
                if (core.LowerTeethConfiguration.Value != ETeethConfiguration.PremanufacturedTeeth)
                {
                    srcs = [eDentalObject.UF_PM_Template_Tooth_LJ];
                }
            }
            // A null result means generation failed. A false success flag means a tooth intersects
            // the jaw, and each case has its own dialog.
            var result = await Tools.Tools.CreateToothPockets(srcs, dst, offset).WaitUntilFinishedAndGetResult();
            if (result is null)
            {
                await MainViewModel.InformationDialogByResources(nameof(Resources.Warning_PocketRemoval_Title), nameof(Resources.Warning_PocketGenerationFailed_Message), new DialogID(1));
                return false;
            }
            else if (!result.Value.success)
            {
                if (dst.IsUpper())
                {
                    await MainViewModel.InformationDialogByResources(nameof(Resources.Warning_PocketRemoval_Title), nameof(Resources.Warning_UpperToothIntersectsJaw_Message), new DialogID(2));
                }
                if (dst.IsLower())
                {
                    await MainViewModel.InformationDialogByResources(nameof(Resources.Warning_PocketRemoval_Title), nameof(Resources.Warning_LowerToothIntersectsJaw_Message), new DialogID(3));
                }
                return false;
            }

            // Pocket info and the pocketed flag are set only after success.
            if (dst.IsUpper())
            {
                core.PocketsUpper.Set(result.Value.info);
                core.PocketedUpper.Set(true);
            }
            if (dst.IsLower())
            {
                core.PocketsLower.Set(result.Value.info);
                core.PocketedLower.Set(true);
            }
        }
        return true;
    }
    #endregion

    #endregion

    #endregion

    /// <summary>
    /// Each finished renderer edit becomes a history item labelled from its mode and jaw.
    /// </summary>
    private Task CallbackAsync(FreeFormingMessage e) => SaveHistoryAsync(e);

    /// <summary>
    /// Sends the current brush settings to the renderers of slots 0 and 1 and of UF_Gums. Brush 0
    /// is used when none loaded. A missing renderer gives null, which WhenAllNonNull skips.
    /// </summary>
    private async Task SendFreeFormingMessageAsync()
    {
        uint brushId = 0;
        if (_brushes is { Count: >= 1 })
        {
            brushId = _brushes.FirstOrDefault();
        }

        var mode = FreeFormingMode.Value;
        // Remove is Add with negated strength; for example, 10 becomes minus 10.
        float strength = _strengthParameter.Value * (mode == EFreeFormingMode.Remove ? -1 : 1);
        float size = _brushSizeParameter.Value;

        // A snapshot of the colliders is sent, so later set changes need a new message.
        var os = _colliders.ToArray();
        await new[]
        {
            App.Current.D3DMain.GetRenderer<IFreeFormingRender>(GetInputSlotItem(0))?.SetModeAsync(mode, brushId, size, strength, os),
            App.Current.D3DMain.GetRenderer<IFreeFormingRender>(GetInputSlotItem(1))?.SetModeAsync(mode, brushId, size, strength, os),
            App.Current.D3DMain.GetRenderer<IFreeFormingRender>(eToolObject.UF_Gums)?.SetModeAsync(mode, brushId, size, strength, os)
        }.WhenAllNonNull();
    }


    #region Postprocessing

    /// <summary>
    /// For each shown jaw, merges gum and teeth into the combined mesh. A BDS denture whose teeth
    /// slot holds the UF_Teeth mesh uses the secure union; otherwise the meshes are added. With no
    /// jaw shown, the result is true.
    /// </summary>
    private async Task<bool> PostprocessAsync()
    {
        var success = true;

        var tasks = new List<DispatchedParallelTask>();

        var ucs = ConvertInputSlot(0, ETernary.Yes);
        var ujs = ConvertInputSlot(1, ETernary.Yes);
        var ulp = ConvertInputSlot(4, ETernary.Yes);
        var uup = ConvertInputSlot(5, ETernary.Yes);
        bool isFullDentureMode = Resources.AppModeProperty.Value == EAppMode.BDS;

        if (ShowUJ)
        {
            var combinedM = eDentalObject.UF_Combined_UJ;
            // An empty teeth slot gives 0, which turns off the boolean union.
            eDentalObject teethM = uup.Any() ? uup.ElementAt(0) : 0UL;
            bool useBooleanOp = isFullDentureMode && teethM == eDentalObject.UF_Teeth_UJ;
            var srcs = ujs.Union(uup);
            tasks.Add(useBooleanOp ?
                 Tools.Tools.SecureDentureUnion([.. srcs], combinedM, true) :
                 Tools.Tools.AddMeshes([.. srcs], combinedM, true, true));
        }
        if (ShowLJ)
        {
            var combinedM = eDentalObject.UF_Combined_LJ;
            eDentalObject teethM = ulp.Any() ? ulp.ElementAt(0) : 0UL;
            bool useBooleanOp = isFullDentureMode && teethM == eDentalObject.UF_Teeth_LJ;
            var srcs = ucs.Union(ulp);
            tasks.Add(useBooleanOp ?
                 Tools.Tools.SecureDentureUnion([.. srcs], combinedM, true) :
                 Tools.Tools.AddMeshes([.. srcs], combinedM, true, true));
        }

        await tasks.WhenAllNonNull();

        success &= tasks.All(task => task.Succeeded);
        return success;
    }

    #endregion

    #region HistoryManagement

    /// <summary>
    /// Nothing is recorded during a restore. Without an id, the key comes from the mode plus a jaw
    /// suffix, for example HistoryItem_Morph_Add plus UJ.
    /// </summary>
    public async Task SaveHistoryAsync(FreeFormingMessage? message, string? id = null)
    {
        if (HistoryManager.Instance.IsRestoring) return;

        var resourceKey = string.Empty;

        if (id is null)
        {
            switch (message!.FreeFormingMode)
            {
                case EFreeFormingMode.Add: resourceKey = nameof(Resources.HistoryItem_Morph_Add); break;
                case EFreeFormingMode.Remove: resourceKey = nameof(Resources.HistoryItem_Morph_Remove); break;
                case EFreeFormingMode.Smooth: resourceKey = nameof(Resources.HistoryItem_Morph_Smooth); break;
                case EFreeFormingMode.Flatten: resourceKey = nameof(Resources.HistoryItem_Morph_Flatten); break;
            }
            resourceKey += message!.DentalObject.IsUpper() ? "UJ" : "LJ";
        }
        else
        {
            resourceKey = id;
        }

        // Lower changes come first, and their count is stored so that a restore can split the list
        // again. A vertex count of -1 means the jaw had no changes.
        var changes = new List<DentalGumAndTeethRenderer.Editing>();
        var lower = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(0));
        var collL = lower?.GetChanges();
        int vertexCountL = -1;
        if (collL != null)
        {
            changes.AddRange(collL);
            vertexCountL = lower!.NumVertices;
        }
        var changesCountL = changes.Count;
        var upper = App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(1));
        var collU = upper?.GetChanges();
        int vertexCountU = -1;
        if (collU != null)
        {
            changes.AddRange(collU);
            vertexCountU = upper!.NumVertices;
        }

        // TryAdd leaves keys already returned by CollectParameters unchanged.
        var dict = CollectParameters();
        dict.TryAdd(TagFreeFormingMode, message?.FreeFormingMode ?? FreeFormingMode.Value);
        dict.TryAdd(TagLowerJawChangesCount, changesCountL);
        dict.TryAdd(TagLowerJawVertexCount, vertexCountL);
        dict.TryAdd(TagUpperJawVertexCount, vertexCountU);

        // The last argument is true only for id-based entries such as the template apply.
        await HistoryManager.AddHistoryItemAsync(this, resourceKey, changes, dict, id is not null);
    }

    /// <summary>
    /// The mode defaults to Add when it was not recorded. Parameters are re-triggered so their
    /// values reach the renderers again.
    /// </summary>
    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        await base.RestoreToolStateAsync(e);

        List<DentalGumAndTeethRenderer.Editing>? lowerPart = null, upperPart = null;
        int lowerCount = 0, upperCount = 0;

        e.ParseSafely(TagFreeFormingMode, out EFreeFormingMode mode, EFreeFormingMode.Add, Conversions.AsEnum<EFreeFormingMode>);
        await FreeFormingMode.SetAsync(mode);

        await _strengthParameter.TriggerValueChangedAsync();
        await _brushSizeParameter.TriggerValueChangedAsync();

        if (AdditionalToolsExpand is not null)
        {
            await AdditionalToolsExpand.TeethRemovalOffsetParameterU.TriggerValueChangedAsync();
            await AdditionalToolsExpand.TeethRemovalOffsetParameterL.TriggerValueChangedAsync();
        }

        var changes = e.GetBinaryData<DentalGumAndTeethRenderer.Editing>();
        if (changes != null)
        {

            // Example: seven changes with a lower count of three give lower entries 0 to 2 and
            // upper entries 3 to 6.
            e.ParseSafely(TagLowerJawChangesCount, out int lower, 0, Conversions.AsInt);
            lowerPart = changes.GetRange(0, lower);
            upperPart = changes.GetRange(lower, changes.Count - lower);

            e.ParseSafely(TagLowerJawVertexCount, out lowerCount, -1, Conversions.AsInt);
            e.ParseSafely(TagUpperJawVertexCount, out upperCount, -1, Conversions.AsInt);
        }

        // Without binary data, both parts stay null and the counts stay 0.
        await new Task?[]
        {
            App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(0))?.SetChangesAsync(lowerPart, lowerCount),
            App.Current.D3DMain.GetRenderer<DentalGumAndTeethRenderer>(GetInputSlotItem(1))?.SetChangesAsync(upperPart, upperCount)
        }.WhenAllNonNull();
    }

    #endregion

    #region Dispose MeshHandleOnRecordStart

    /// <summary>
    /// Deletes the mesh copy held by the given recording property and resets it.
    /// </summary>
    private void DestroyRecordingMesh(Property<eDentalObject> wrapped)
    {
        // Only a nonzero handle is destroyed. The destroy is not awaited, and resetting to 0 lets
        // IsGingivaRecordingActive fall once both handles are 0.
        if (wrapped.Value != 0)
        {
            _ = CoreTools.Destroy([wrapped.Value]);
            wrapped.Set(0);
        }

    }
    #endregion
}
#nullable restore
