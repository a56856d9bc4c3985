/*
 * Drives the abutment-selection step of the encode workflow, one tooth at a time. A tooth comes
 * from AbutmentCollection's tooth list or from the teeth overview, and a click on a jaw runs
 * marker detection. The detected candidate ids fill _ids for the flip adapter, and the chosen
 * library abutment fills the implant-diameter, abutment-diameter and height combo boxes. Its mesh
 * is loaded into the main view, fitted, and coloured by deviation, with a preview in a side panel;
 * the rotation slider turns it around the fitted pose (_toolPose). Stencilling cuts the abutment
 * out, records component and placement in AbutmentCollection, and advances. The counters _ignore0,
 * _initialSetup and _lockDetection stop programmatic combo and index changes from re-entering the
 * selection logic.
 */
using Dental.CAD.History;
using Dental.CAD.LibraryReaders;
using Dental.CAD.Logic.Encode;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.CAD.UserControls;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Interaction;
using Dental.Utils.Library;
using Dental.Utils.Library.DentalNotation;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.LibraryReaders;
using Dental.Utils.License;
using Dental.Utils.Messages;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Popups;
using Dental.Utils.Project;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Dental.CAD.LibraryReaders.AbutmentsLib;
using static Dental.Utils.Extensions;
using ToolBox = Dental.CAD.Tools.Tools;
using CoreTools = Dental.VisLib.Core.Tools;
using Style = Dental.VisLibPP.XMLUtils.Style;
using Vector4 = System.Numerics.Vector4;
using static Dental.Utils.BusyMessage;
using Tooth = Dental.Utils.Core.Tooth;

namespace Dental.CAD.ViewModels.Encode
{
    /// <summary>
    /// Flip control over uint library ids taken from _ids, and also the model for a side 3D panel
    /// that SetContextPanel hands in.
    /// </summary>
    public class SelectAbutmentViewModel : FlipControlledVMBase<uint>, ID3DPanelModel
    {
        /// <summary>
        /// Values are parsed from an abutment's ScrewType string with AsEnum; a string that does
        /// not parse maps to Undefined. ToString() of the current value is compared
        /// case-insensitively with ScrewType to filter the library.
        /// </summary>
        public enum ScrewSystems
        {
            Undefined = -1,
            TSV,
            Certain,
            ExHex
        }

        /// <summary>
        /// DetectAbutmentAsync keeps at most this many candidate ids.
        /// AnnotateAbutmentInfoOnJawMeshAsync also reuses it as the label offset when no direction
        /// is found.
        /// </summary>
        public const int MaxAbutmentSuggestions = 10;
        /// <summary>
        /// Half-width of the deviation colour legend (LegendMin = -0.2, LegendMax = 0.2). It is
        /// also passed to CutOutAbutmentAsync.
        /// </summary>
        public const float DeviationScale = 0.2f;

        /// <summary>
        /// Rotation slider around the fitted pose, bounded at -180 and 180. Its value is turned
        /// into radians in MarkerPositioningAsync.
        /// </summary>
        private readonly SingleRangeParameter _rotationParameter;
        /// <summary>
        /// Jaw-presence flags, set once in InitializeAsync from the meshes in input slot 0.
        /// OverviewView and GetStyle read them.
        /// </summary>
        private readonly Property<bool> _bothJaws;
        private readonly Property<bool> _onlyUpperJaw;
        private readonly Property<bool> _onlyLowerJaw;

        /// <summary>
        /// While nonzero, ReplaceAbutmentAsync returns at once. AbutmentDetectedAsync raises it
        /// while it fills the combo boxes, so the mesh loads only once, after the fill.
        /// </summary>
        private int _initialSetup;
        /// <summary>
        /// Re-entrancy counter for AbutmentDetectedAsync. Only the call that raises it from 0 to 1
        /// does any work; overlapping calls just increment and decrement it.
        /// </summary>
        private int _lockDetection;
        /// <summary>
        /// While nonzero, the three combo-box handlers return immediately. It is raised around
        /// every programmatic fill of the lists or index changes, so those changes do not start
        /// CallbackCoreAsync again.
        /// </summary>
        private int _ignore0;
        /// <summary>
        /// Colour lookup texture, loaded when the view is shown and deleted when it is hidden.
        /// SetFalseColors assigns it to the renderer and to the legend.
        /// </summary>
        private uint _lookupTextureID;
        /// <summary>
        /// Serialises the pair of world-transform and false-colour updates on the main abutment
        /// renderer across the rotate, flip and load paths.
        /// </summary>
        private readonly object _lockRotation;

        /// <summary>
        /// Abutment library keyed by the uint id that DetectAbutment reports and the flip adapter
        /// lists. RegisterAbutmentLibraryAsync fills it.
        /// </summary>
        private readonly Dictionary<uint, Abutment> _toolAbutmentsLibrary;
        /// <summary>
        /// Component and article entries from the library. They are filtered by implant diameter
        /// and screw type to build Components and to find the article number when stencilling.
        /// </summary>
        private readonly List<AbutmentInfo> _toolAbutmentArticles;

        /// <summary>
        /// Side panel handed in through SetContextPanel. When it is null, Update3DPreviewViewer
        /// still loads the preview mesh but does not place it.
        /// </summary>
        private D3DApp _customView;

        public readonly EncodeTeethOverviewViewModel TeethOverviewVM;

        #region Page
        /// <summary>
        /// Display name and reliability of the current choice. GoToNextToothAsync copies them onto
        /// the tooth entry.
        /// </summary>
        private string _abutment;
        private string _reliability;
        /// <summary>
        /// Implant diameter of the chosen abutment. PlatformSwitched compares the platform-switch
        /// selection against it.
        /// </summary>
        public int _implantDiameter;

        /// <summary>
        /// Holds the wizard image while edit mode hides it, so ShowAndHideWizardContentImage can
        /// restore it afterwards.
        /// </summary>
        private string _currentContentImage;
        #endregion

        #region MarkerDetection
        /// <summary>
        /// Tooth number taken from _selectedID2 whenever a mesh is loaded. MarkerPositioningAsync
        /// reads it to find the jaw mesh.
        /// </summary>
        private int? _selectedID;

        /// <summary>
        /// Library key of the abutment that is currently selected. CallbackCoreAsync compares a new
        /// match against it to decide whether the mesh has to be reloaded.
        /// </summary>
        private uint? _selectedAHandle;

        /// <summary>
        /// Working abutment for the current tooth. It receives abutment.Copy() on detection, and
        /// UpdateSelectedAbutmentAsync fills it with CopyTo.
        /// </summary>
        private Abutment _selectedAbutment;

        /// <summary>
        /// Tooth and clicked jaw object saved by detection. InnerLoadAndEvaluateAbutmentAsync needs
        /// both to have values, and GoToNextToothAsync clears them.
        /// </summary>
        private int? _selectedID2;
        private eDentalObject? _selectedH;

        /// <summary>
        /// Changing it runs SetScrewSystemImplAsync, which rebuilds all three combo lists for the
        /// new system.
        /// </summary>
        public readonly AsyncUIPropertyS<ScrewSystems> ScrewSystem;

        /// <summary>
        /// The three likelihoods are read from _abutmentSelection and fall back to 0 when nothing
        /// is selected.
        /// </summary>
        public readonly UIPropertyS<float> LikelihoodSystem;

        public readonly UIPropertyS<float> LikelihoodRadius;

        public readonly UIPropertyS<float> LikelihoodCode;

        /// <summary>
        /// The three step modes. NoSelectionCompleteAsync, GoToNextToothAsync and
        /// OnVisibilityChanged switch them together.
        /// </summary>
        public readonly UIPropertyS<bool> ShowEditMode;
        public readonly UIPropertyS<bool> ShowFinishMode;
        public readonly UIPropertyS<bool> ShowSelectAbutmentMode;

        /// <summary>
        /// Combo-box indices. Each one has an IndexCollectionHelperS that converts between an index
        /// and the value in its collection.
        /// </summary>
        public readonly AsyncUIPropertyS<int> SelectedIndexAbutmentHeight;
        public readonly AsyncUIPropertyS<int> SelectedIndexAbutmentDiameter;
        public readonly AsyncUIPropertyS<int> SelectedIndexImplantDiameter;

        public readonly ObservableCollection<int> AbutmentHeights = [];
        public readonly ObservableCollection<uint> AbutmentDiameters = [];
        public readonly ObservableCollection<int> ImplantDiameters = [];

        /// <summary>
        /// The library abutment currently shown. The likelihoods, code text, CanPlatformSwitch and
        /// the adapter text are all computed from it.
        /// </summary>
        private readonly Property<Abutment> _abutmentSelection = new(default(Abutment));

        private readonly IndexCollectionHelperS<int> _abutmentHeightHelper;
        private readonly IndexCollectionHelperS<uint> _abutmentDiameterHelper;
        private readonly IndexCollectionHelperS<int> _implantDiameterHelper;
        private readonly IndexCollectionHelperS<int> _platformSwitchHelper;

        public readonly UIPropertyC<string> CurrentAbutmentCode;

        public readonly UIPropertyS<bool> CanResetRotation;
        public readonly UIPropertyS<bool> CanStencil;
        public readonly UIPropertyS<bool> CanSkip;

        /// <summary>
        /// True when the shown abutment supports a platform switch.
        /// </summary>
        public readonly UIPropertyS<bool> CanPlatformSwitch;

        /// <summary>
        /// Implant diameters of platform-switch abutments with the same screw system. The selected
        /// index picks the diameter used in place of the abutment's own.
        /// </summary>
        public readonly ObservableCollection<int> PlatformSwitchImplantDiameter = [];
        public readonly AsyncUIPropertyS<int> SelectedIndexPlatformSwitchImplantDiameter;
        public readonly UIPropertyS<bool> PlatformSwitched;

        public readonly UIPropertyC<string> FinishText;

        /// <summary>
        /// Component names for the combo box, built by UpdateComponentList.
        /// </summary>
        public readonly ObservableCollection<string> Components = [];
        /// <summary>
        /// Libraries, implant types and subtypes form a cascade: each selection fills the list
        /// below it. The collection watchers re-evaluate CanStencil when contents change.
        /// </summary>
        public readonly ObservableCollection<ItemLibrary> Libraries = [];
        public readonly CollectionWatcher<ItemLibrary> LibrariesCW;

        public readonly ObservableCollection<ImplantTypeConfig> ImplantTypes = [];
        public readonly CollectionWatcher<ImplantTypeConfig> ImplantTypesCW;

        public readonly ObservableCollection<ImplantSubtypeConfig> ImplantSubTypes = [];
        public readonly CollectionWatcher<ImplantSubtypeConfig> ImplantSubTypesCW;

        /// <summary>
        /// Changing the component refills Libraries, which in turn resets the implant type and
        /// subtype selections.
        /// </summary>
        public readonly AsyncUIPropertyC<string> SelectedComponent;

        /// <summary>
        /// Tooth number being edited; 0 means no tooth is selected.
        /// </summary>
        public readonly UIPropertyS<int> CurrentSelectedTooth;
        public readonly UIPropertyC<string> CurrentSelectedToothText;

        public readonly UIPropertyS<Thickness> ToothPaddingThickness;
        public readonly UIPropertyS<Thickness> ToothBorderThickness;

        public readonly UIPropertyS<bool> IsDemoMode;
        public readonly UIPropertyS<bool> IsStandAloneMode;
        /// <summary>
        /// Gate for the wizard's next step, computed in the constructor.
        /// </summary>
        private readonly Property<bool> _canGoNext;
        public readonly UIPropertyS<bool> ShowToothNotSelectedWarning;

        /// <summary>
        /// Shown only when the target CAD exports an implant position. Only then are library, type
        /// and subtype required.
        /// </summary>
        public readonly UIPropertyS<bool> ShowImplantPositionSpecificParams;
        public readonly AsyncUIPropertyC<ItemLibrary> SelectedLibrary;
        public readonly UIPropertyS<bool> ShowLibrarySelection;

        public readonly AsyncUIPropertyC<ImplantTypeConfig> SelectedImplantType;
        public readonly UIPropertyS<bool> ShowImplantTypeSelection;

        public readonly UIPropertyC<ImplantSubtypeConfig> SelectedImplantSubType;
        public readonly UIPropertyS<bool> ShowImplantSubTypeSelection;
        #endregion

        /// <summary>
        /// Null in the overview. Otherwise it selects the jaw split in GetStyle: values above 28
        /// show the lower group and values up to 28 show the upper group.
        /// </summary>
        private int? _selectedToothIndex;

        /// <summary>
        /// Opacity switch for the main abutment mesh in GetStyle.
        /// </summary>
        private bool _abutmentVisible;

        /// <summary>
        /// Fitted abutment mesh in the main view, or Null. DestroyMainRendererAsync resets it.
        /// </summary>
        private eDentalObject _mainHandle;

        /// <summary>
        /// Preview mesh in the side panel, or Null.
        /// </summary>
        private eDentalObject _customHandle;

        /// <summary>
        /// Pose returned by FitAbutmentAsync. The slider rotates relative to it, and it is used for
        /// stencilling and marker placement.
        /// </summary>
        private Matrix4x4 _toolPose;
        /// <summary>
        /// Pivot points computed after a load: _rotationPt for centring the view, _worldPt for the
        /// app pivot.
        /// </summary>
        private Vector3 _rotationPt;
        private Vector3 _worldPt;

        /// <summary>
        /// Candidate ids from the last detection. This is the adapter's data (GetAdapterDataOnce).
        /// </summary>
        private readonly ObservableCollection<uint> _ids;


        public SelectAbutmentViewModel() : this(CtorArgs.Default) { }

        public SelectAbutmentViewModel(CtorArgs args) : base(args)
        {
            // The overview calls OnTeethOverviewPressed, which acts only in stand-alone mode.
            TeethOverviewVM = new EncodeTeethOverviewViewModel(OnTeethOverviewPressed)
            {
                IsNested = true
            };

            LibrariesCW = new CollectionWatcher<ItemLibrary>(Libraries);
            ImplantTypesCW = new CollectionWatcher<ImplantTypeConfig>(ImplantTypes);
            ImplantSubTypesCW = new CollectionWatcher<ImplantSubtypeConfig>(ImplantSubTypes);

            IsDemoMode = new UIPropertyS<bool>(UID(nameof(IsDemoMode)), UIAutoCompute.Get(AllViewModels.IsDemoMode));
            // Stand-alone unless the app was activated by files or a project file is set; it is
            // also stand-alone whenever SilentHistory is false or unset. Because && binds before
            // ||, activation by files with a project and SilentHistory true gives false. Each
            // recompute also refreshes the help id.
            IsStandAloneMode = new UIPropertyS<bool>(UID(nameof(IsStandAloneMode)), UIAutoCompute.Get(App.Current.ActivatedByFiles, App.Current.ProjectFile, (a, b) => !a && b == null || !App.Current.XMLModule.SilentHistory.GetValueOrDefault(), UpdateHelpID));
            ScrewSystem = new AsyncUIPropertyS<ScrewSystems>(UID(nameof(ScrewSystem)), new AsyncUIPropertyCA<ScrewSystems>((enforce, self) => SetScrewSystemImplAsync(), null, ScrewSystems.TSV, null, false, null));

            // Entering or leaving edit mode hides or restores the wizard image and refreshes the
            // help id.
            ShowEditMode = new UIPropertyS<bool>(UID(nameof(ShowEditMode)), new UIPropertyCA<bool>((enforce, fromCode, self) =>
            {
                ShowAndHideWizardContentImage();
                UpdateHelpID(enforce, null);
            }, null, false, null, null));
            ShowFinishMode = new UIPropertyS<bool>(UID(nameof(ShowFinishMode)));
            ShowSelectAbutmentMode = new UIPropertyS<bool>(UID(nameof(ShowSelectAbutmentMode)), new UIPropertyCA<bool>((enforce, fromCode, self) => UpdateHelpID(enforce, null), null, true, null, null));

            // Next is allowed in stand-alone mode or once finish is shown, but never while
            // editing. AddCondition registers it with the step logic.
            _canGoNext = new Property<bool>(AutoCompute.Get(IsStandAloneMode, ShowFinishMode, ShowEditMode, (a, b, c) => (a || b) && !c));
            AddCondition(_canGoNext);

            LikelihoodSystem = new UIPropertyS<float>(UID(nameof(LikelihoodSystem)), UIAutoCompute.Get(_abutmentSelection, a => a?.LikeliHoodSystem ?? 0f));
            LikelihoodRadius = new UIPropertyS<float>(UID(nameof(LikelihoodRadius)), UIAutoCompute.Get(_abutmentSelection, a => a?.LikeliHoodRadius ?? 0f));
            LikelihoodCode = new UIPropertyS<float>(UID(nameof(LikelihoodCode)), UIAutoCompute.Get(_abutmentSelection, a => a?.LikeliHoodCode ?? 0f));

            CurrentAbutmentCode = new UIPropertyC<string>(UID(nameof(CurrentAbutmentCode)), UIAutoCompute.Get(_abutmentSelection, a => a?.DisplayName ?? string.Empty), false);

            CanPlatformSwitch = new UIPropertyS<bool>(UID(nameof(CanPlatformSwitch)), UIAutoCompute.Get(_abutmentSelection, a => a?.PlatformSwitch ?? false));
            // A different platform-switch diameter changes which articles match, so the component
            // list is rebuilt.
            SelectedIndexPlatformSwitchImplantDiameter = new AsyncUIPropertyS<int>(UID(nameof(SelectedIndexPlatformSwitchImplantDiameter)), PlatformSwitchImplantDiameter.GetCA((enforce, self) => UpdateComponentList()));
            _platformSwitchHelper = PlatformSwitchImplantDiameter.BindIndexAndCollectionS(SelectedIndexPlatformSwitchImplantDiameter);

            // Component change starts the library, implant type and subtype cascade through
            // UpdateLibrariesList.
            SelectedComponent = new AsyncUIPropertyC<string>(UID(nameof(SelectedComponent)), new AsyncUIPropertyCA<string>((enforce, self) => UpdateLibrariesList(), null, null, null, false, null), false);

            FinishText = new UIPropertyC<string>(UID(nameof(FinishText)));

            CurrentSelectedTooth = new UIPropertyS<int>(UID(nameof(CurrentSelectedTooth)));

            ShowToothNotSelectedWarning = new UIPropertyS<bool>(UID(nameof(ShowToothNotSelectedWarning)));

            // Tooth 0 gives an empty string. Otherwise the text comes from the notation
            // translation table, or the number itself when there is none. Each recompute also
            // hides the tooth-not-selected warning.
            CurrentSelectedToothText = new UIPropertyC<string>(UID(nameof(CurrentSelectedToothText)), UIAutoCompute.Get(CurrentSelectedTooth, DentalNotationDataService.Instance.CurrentDentalNotation,
                (currentSelectedTooth, currentDentalNotation) =>
                {
                    ShowToothNotSelectedWarning.Set(false);

                    return currentSelectedTooth == 0
                        ? string.Empty
                        : DentalNotationDataService.Instance.DentalTranslations != null
                            ? DentalNotationDataService.Instance.DentalTranslations[currentSelectedTooth]
                            : currentSelectedTooth.ToString();
                }), false);

            ToothPaddingThickness = new UIPropertyS<Thickness>(UID(nameof(ToothPaddingThickness)), UIAutoCompute.Get(CurrentSelectedTooth, DentalNotationDataService.Instance.CurrentDentalNotation,
                DentalNotationDataService.Instance.ComputeVisualizationPaddingThickness));

            ToothBorderThickness = new UIPropertyS<Thickness>(UID(nameof(ToothBorderThickness)), UIAutoCompute.Get(CurrentSelectedTooth, DentalNotationDataService.Instance.CurrentDentalNotation,
                DentalNotationDataService.Instance.ComputeVisualizationBorderThickness));

            _rotationParameter = new SingleRangeParameter(ToolViewModelBase.DefaultPrefix(args) + "@SelectedAbutmentRotation_ParamName", -180f, 180f, 0f, 1f) { Unit = Resources.GetString("Unit_DEG") };
            // Any slider change clears CanResetRotation, and nothing else happens while the slider
            // is held. The lambda reads CanResetRotation only when it runs, after the constructor
            // assigns it below.
            _rotationParameter.ValueChangedAsync.Add(async s =>
            {
                CanResetRotation.Set(false);
                if (s.Hold) return;
                await RotationSliderValueChangedAsync();
            });
            RegisterParameter(_rotationParameter);

            _bothJaws = new Property<bool>(false);
            _onlyUpperJaw = new Property<bool>(false);
            _onlyLowerJaw = new Property<bool>(false);
            _lockRotation = new object();

            // Reset is possible only when the slider is more than 0.001 degrees away from zero.
            CanResetRotation = new UIPropertyS<bool>(UID(nameof(CanResetRotation)), UIAutoCompute.Get(() => Math.Abs(_rotationParameter.Value) > 0.001f));

            // Skip is possible while any tooth entry is not yet Handled.
            CanSkip = new UIPropertyS<bool>(UID(nameof(CanSkip)), UIAutoCompute.Get(() => AbutmentCollection.Instance.ToolToothList.Any(o => !o.Value.Handled)));

            _toolAbutmentsLibrary = new();
            _toolAbutmentArticles = [];

            // True when a switch index is chosen and its diameter differs from the abutment's own.
            // Example: own diameter 40, list [35, 40], index 0 gives 35 ≠ 40, so it is switched;
            // index 1 gives 40, so it is not.
            PlatformSwitched = new UIPropertyS<bool>(UID(nameof(PlatformSwitched)), UIAutoCompute.Get(SelectedIndexPlatformSwitchImplantDiameter, impD => _platformSwitchHelper.GetValue() != _implantDiameter && impD > -1));

            // The height index only re-runs the library lookup through ComboboxValueChanged3Async.
            SelectedIndexAbutmentHeight = new AsyncUIPropertyS<int>(UID(nameof(SelectedIndexAbutmentHeight)), AbutmentHeights.GetCA(async (enforce, self) =>
            {
                await ComboboxValueChanged3Async();
            }));
            _abutmentHeightHelper = AbutmentHeights.BindIndexAndCollectionS(SelectedIndexAbutmentHeight);

            // The abutment-diameter index refreshes the heights first, through
            // ComboboxValueChanged1Async.
            SelectedIndexAbutmentDiameter = new AsyncUIPropertyS<int>(UID(nameof(SelectedIndexAbutmentDiameter)), AbutmentDiameters.GetCA(async (enforce, self) =>
            {
                await ComboboxValueChanged1Async();
            }));
            _abutmentDiameterHelper = AbutmentDiameters.BindIndexAndCollectionS(SelectedIndexAbutmentDiameter);

            // The implant-diameter index refreshes both the abutment diameters and the heights,
            // through ComboboxValueChanged2Async.
            SelectedIndexImplantDiameter = new AsyncUIPropertyS<int>(UID(nameof(SelectedIndexImplantDiameter)), ImplantDiameters.GetCA(async (enforce, self) =>
            {
                await ComboboxValueChanged2Async();
            }));
            _implantDiameterHelper = ImplantDiameters.BindIndexAndCollectionS(SelectedIndexImplantDiameter);

            // True only when the target CAD has an export item whose Type equals the
            // implant-position constant, ignoring case; a null CAD gives false.
            ShowImplantPositionSpecificParams = new UIPropertyS<bool>(UID(nameof(ShowImplantPositionSpecificParams)), UIAutoCompute.Get(AbutmentCollection.Instance.SelectedTargetCAD, selectedCAD =>
                selectedCAD?.ExportItems.Any(o => o.Type.Equals(Constants.ENCODE_EXPORT_IMPLANTPOSITION, StringComparison.OrdinalIgnoreCase)) == true));

            SelectedLibrary = new AsyncUIPropertyC<ItemLibrary>(UID(nameof(SelectedLibrary)), new AsyncUIPropertyCA<ItemLibrary>((enforce, self) => UpdateImplantTypesList(), null, null, null, false, new IndexedOn<ItemLibrary, string>(() => Libraries, o => o.Name)), false);
            // The selector appears only when implant-position parameters apply and there is more
            // than one library to choose from. The subtype and type selectors follow the same
            // rule.
            ShowLibrarySelection = new UIPropertyS<bool>(UID(nameof(ShowLibrarySelection)), UIAutoCompute.Get(ShowImplantPositionSpecificParams, LibrariesCW.Count, (ShowImplantPositionSpecificParams, count) => ShowImplantPositionSpecificParams && count > 1));

            SelectedImplantType = new AsyncUIPropertyC<ImplantTypeConfig>(UID(nameof(SelectedImplantType)), new AsyncUIPropertyCA<ImplantTypeConfig>((enforce, self) => UpdateImplantSubTypesList(), null, null, null, false, new IndexedOn<ImplantTypeConfig, string>(() => ImplantTypes, i => i.Keyword)), false);
            ShowImplantTypeSelection = new UIPropertyS<bool>(UID(nameof(ShowImplantTypeSelection)), UIAutoCompute.Get(ShowImplantPositionSpecificParams, ImplantTypesCW.Count, (ShowImplantPositionSpecificParams, count) => ShowImplantPositionSpecificParams && count > 1));

            SelectedImplantSubType = new UIPropertyC<ImplantSubtypeConfig>(UID(nameof(SelectedImplantSubType)), new UIPropertyCA<ImplantSubtypeConfig>(null, null, null, new IndexedOn<ImplantSubtypeConfig, string>(() => ImplantSubTypes, i => i.Keyword)), false);
            ShowImplantSubTypeSelection = new UIPropertyS<bool>(UID(nameof(ShowImplantSubTypeSelection)), UIAutoCompute.Get(ShowImplantPositionSpecificParams, ImplantSubTypesCW.Count, (ShowImplantPositionSpecificParams, count) => ShowImplantPositionSpecificParams && count > 1));

            // A component is always required. When implant-position parameters apply, every
            // non-empty cascade list also needs a selection. Example: two libraries and none
            // selected gives false; an empty subtype list needs no subtype.
            CanStencil = new UIPropertyS<bool>(UID(nameof(CanStencil)), UIAutoCompute.Get(SelectedComponent, SelectedLibrary, SelectedImplantType, SelectedImplantSubType,
                ShowImplantPositionSpecificParams, LibrariesCW.ContainsItems, ImplantTypesCW.ContainsItems, ImplantSubTypesCW.ContainsItems,
                (selectedComponent, selectedLibrary, selectedImplantType, selectedImplantSubType, ShowImplantPositionSpecificParams, librariesCwHasItems, implantTypesCwHasItems, implantSubTypesCwHasItems) =>
            {
                var e = selectedComponent != null;
                if (ShowImplantPositionSpecificParams)
                {
                    e = e && (!librariesCwHasItems || selectedLibrary != null) && (!implantTypesCwHasItems || selectedImplantType != null) && (!implantSubTypesCwHasItems || selectedImplantSubType != null);
                }
                return e;
            }));

            LibrariesCW.AddResponse(o => CanStencil.UpdateSelfAndDependent());
            ImplantTypesCW.AddResponse(o => CanStencil.UpdateSelfAndDependent());
            ImplantSubTypesCW.AddResponse(o => CanStencil.UpdateSelfAndDependent());

            // Reset, stencil and skip are enabled by their Can properties. Fine alignment has no
            // guard and checks its handles inside.
            ResetRotationCommand = new AsyncRelayCommand(RCCA(nameof(ResetRotationCommand)), new AsyncRelayCommand.CA(true, CanResetRotation), ResetRotationImplAsync);

            StencilCommand = new AsyncRelayCommand(RCCA(nameof(StencilCommand)), new AsyncRelayCommand.CA(true, CanStencil), StencilAbutmentImplAsync);

            FineAlignAbutmentCommand = new AsyncRelayCommand(RCCA(nameof(FineAlignAbutmentCommand)), null, ApplyFineAlignAbutmentImplAsync);

            SkipCommand = new AsyncRelayCommand(RCCA(nameof(SkipCommand)), new AsyncRelayCommand.CA(true, CanSkip), SkipToothImplAsync);

            _ids = [];

            // The adapter text names the current selection, so it is refreshed whenever the
            // selection changes.
            _abutmentSelection.AddDependentProperty(Adapter.Text);
        }

        /// <summary>
        /// Restyles the marker object that changed. It is subscribed only while the view is
        /// visible.
        /// </summary>
        private async Task OnMarkerChanged(MarkerModel model)
        {
            await App.Current.D3DMain.RefreshStyleOfAsync(model.CustomMarkerDentalObjectHandle);
        }

        public SingleRangeParameter[] BindingRotationParameter => [_rotationParameter];

        /// <summary>
        /// Both jaws give Panorama and only the upper jaw gives Buccal. Everything else, including
        /// only the lower jaw or no jaw, gives Lingual.
        /// </summary>
        private D3DApp.EViewProjection OverviewView => _bothJaws.Value
            ? D3DApp.EViewProjection.Panorama
            : _onlyUpperJaw.Value ? D3DApp.EViewProjection.Buccal : D3DApp.EViewProjection.Lingual;

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Confirmation messages with GotoNextStep false send the user back to edit skipped
            // teeth.
            StepSequence.UIConfirmationEvent.Add(StepSequence_UIConfirmationMessageAsync);

            if (IsStandAloneMode.Value)
            {
                await TeethOverviewVM.CodeInitializeAsync();
                WizardImagePath.Set(null, false);
            }

            // Jaw presence is read from input slot 0 and fixes the overview projection and
            // GetStyle's spread behaviour.
            var meshes = ConvertInputSlot(0, ETernary.No).ToArray();

            bool hasLower = meshes.Any(mesh => mesh.IsLower());
            bool hasUpper = meshes.Any(mesh => mesh.IsUpper());

            _bothJaws.Set(hasUpper && hasLower);

            _onlyUpperJaw.Set(hasUpper && !hasLower);

            _onlyLowerJaw.Set(!hasUpper && hasLower);

            CurrentSelectedTooth.Set(0);

            _selectedToothIndex = null;

            var app = App.Current.D3DMain;
            app.SetViewProjection(OverviewView);
            await app.RefreshStyleOfGroupAsync(eDentalObject.Upper);
            await app.RefreshStyleOfGroupAsync(eDentalObject.Lower);

            CanSkip.Set(true);

            // The library has to be loaded before its heights and diameters can fill the combo
            // boxes.
            await RegisterAbutmentLibraryAsync();

            // _ignore0 is raised so these fills do not trigger the combo-box handlers. Implant
            // diameters stay empty until an abutment is detected.
            Interlocked.Increment(ref _ignore0);
            try
            {
                await AbutmentHeights.UIAddRangeAsync(_toolAbutmentsLibrary.Select(o => o.Value.GingivaHeight).Distinct());
                await AbutmentDiameters.UIAddRangeAsync(_toolAbutmentsLibrary.Select(o => o.Value.EPDiameter).Distinct());
                await ImplantDiameters.UIAddRangeAsync([]);

                await UpdateComponentList();
            }
            finally
            {
                Interlocked.Decrement(ref _ignore0);
            }

            // Selects the first tooth that is neither handled nor skipped and loads its marker if
            // an abutment is known.
            await editNextToothAsync();

            CanStencil.Set(false);
            UpdateHelpID(false, null);

            await SyncTeethOverviewVMAsync();
        }

        public override string HelpID { get; set; } = "VM_SelectAbutment_ShowSelectionAbutmentModeStandAlone";

        /// <summary>
        /// Edit mode takes priority. Otherwise the selection id applies only when not stand-alone,
        /// and the stand-alone id is the default.
        /// </summary>
        private void UpdateHelpID(bool enforce, UIPropertyBase<bool> self)
        {
            HelpID = "VM_SelectAbutment_ShowSelectionAbutmentModeStandAlone";

            if (ShowEditMode.Value)
            {
                HelpID = "VM_SelectAbutment_ShowEditMode";
            }
            else if (ShowSelectAbutmentMode.Value && !IsStandAloneMode.Value)
            {
                HelpID = "VM_SelectAbutment_ShowSelectionAbutmentMode";
            }
        }

        /// <summary>
        /// Example: display name "Base" with lock info "Hex" gives "Base (Hex)"; an empty lock info
        /// gives just "Base". GetSelectedComponentAbutmentInfo compares against this exact format.
        /// </summary>
        private string GetComponentName(AbutmentInfo info)
        {
            if (string.IsNullOrWhiteSpace(info.LockInfo))
            {
                return info.ComponentDisplayName;
            }

            StringBuilder b = new StringBuilder();
            b.Append(info.ComponentDisplayName);
            b.Append(" (");
            b.Append(info.LockInfo);
            b.Append(")");
            return b.ToString();
        }

        /// <summary>
        /// Keeps articles that match the implant diameter (the platform-switch value when switched)
        /// and the screw type, or all articles when no abutment is selected. It lists distinct
        /// sorted names, appends the custom entry unless an article has that display name, and
        /// restores the previous selection only if that name is still listed.
        /// </summary>
        private async Task UpdateComponentList()
        {
            string oldSelection = SelectedComponent.Value;

            await Components.UIClearAsync();

            var components = _selectedAbutment != null
                ? _toolAbutmentArticles.Where(c => c.ImplantDiameter == (PlatformSwitched.Value ? _platformSwitchHelper.GetValue() : _selectedAbutment.ImplantDiameter)
                        && string.Equals(c.ScrewDisplayInformation, _selectedAbutment.ScrewType, StringComparison.OrdinalIgnoreCase))
                : _toolAbutmentArticles;

            await Components.UIAddRangeAsync(components?.Select(o => GetComponentName(o)).Distinct().OrderBy(o => o));

            string customAbutment = Resources.GetString("EncodeCustomAbutmentComponent");
            if (components?.FirstOrDefault(o => string.Equals(o.ComponentDisplayName, customAbutment, StringComparison.OrdinalIgnoreCase)) == null)
            {
                await Components.UIAddAsync(customAbutment);
            }

            if (!string.IsNullOrWhiteSpace(oldSelection))
            {
                var newSelection = Components.FirstOrDefault(o => o == oldSelection);
                if (newSelection != null)
                {
                    await SelectedComponent.SetAsync(newSelection);
                }
            }
        }

        /// <summary>
        /// Same filter as UpdateComponentList plus the formatted name, and it needs
        /// _selectedAbutment to be set. It returns null when no article matches.
        /// </summary>
        private AbutmentInfo GetSelectedComponentAbutmentInfo()
        {
            return _toolAbutmentArticles.FirstOrDefault(c => c.ImplantDiameter == (PlatformSwitched.Value ? _platformSwitchHelper.GetValue() : _selectedAbutment.ImplantDiameter) &&
                string.Equals(c.ScrewDisplayInformation, _selectedAbutment.ScrewType, StringComparison.OrdinalIgnoreCase) &&
                GetComponentName(c) == SelectedComponent.Value);
        }

        /// <summary>
        /// Clears the child selection before clearing the list, auto-selects a single library, and
        /// shows the selector only when there is more than one. The two methods below follow the
        /// same pattern for implant types and subtypes.
        /// </summary>
        private async Task UpdateLibrariesList()
        {
            await SelectedLibrary.SetAsync(null);
            await Libraries.UIClearAsync();
            if (SelectedComponent.Value != null)
            {
                await Libraries.UIAddRangeAsync(GetSelectedComponentAbutmentInfo().itemLibraries);
                if (Libraries.Count == 1)
                {
                    await SelectedLibrary.SetAsync(Libraries.First());
                }
            }
            ShowLibrarySelection.Set(Libraries.Count > 1);
        }

        private async Task UpdateImplantTypesList()
        {
            await SelectedImplantType.SetAsync(null);
            await ImplantTypes.UIClearAsync();

            if (SelectedLibrary.Value != null)
            {
                ItemLibrary library = SelectedLibrary.Value;
                await ImplantTypes.UIAddRangeAsync(library.implantTypeConfigs);
                if (ImplantTypes.Count == 1)
                {
                    await SelectedImplantType.SetAsync(ImplantTypes.First());
                }
            }
            ShowImplantTypeSelection.Set(ImplantTypes.Count > 1);
        }

        private async Task UpdateImplantSubTypesList()
        {
            SelectedImplantSubType.Set(null);
            await ImplantSubTypes.UIClearAsync();

            if (SelectedImplantType.Value != null)
            {
                ImplantTypeConfig implantType = SelectedImplantType.Value;
                await ImplantSubTypes.UIAddRangeAsync(implantType.subtypeConfigs);
                if (ImplantSubTypes.Count == 1)
                {
                    SelectedImplantSubType.Set(ImplantSubTypes.First());
                }
            }
            ShowImplantSubTypeSelection.Set(ImplantSubTypes.Count > 1);
        }

        /// <summary>
        /// Destroys both meshes and runs marker detection at the clicked point and ray. Detection
        /// returning null resets to selection mode. The per-vertex false colours go onto the jaw
        /// renderer with alpha set to zero, except entries equal to uint.MaxValue. Up to 10 ids
        /// become candidates; the first, or 0 when empty, is selected, evaluated and fitted.
        /// </summary>
        private async Task DetectAbutmentAsync(eDentalObject currentSelectedObject, HitTestResult hitTestResult)
        {
            await DestroyMainRendererAsync();

            await DestroyPreviewRendererAsync();

            using (_ = new RegionByResource("Message_Abutment_Detect", false))
            {
                var r = await Tools.Tools.DetectAbutment(currentSelectedObject, hitTestResult.PointObjectSpace, hitTestResult.GetObjectSpaceRay());
                if (r == null)
                {
                    await NoSelectionCompleteAsync(currentSelectedObject);
                    return;
                }
                var newC = r.FalseColors;
                for (int i = 0; i < newC.Length; i++)
                {
                    if (newC[i] != uint.MaxValue)
                    {
                        var c = new Vortice.Mathematics.Color(newC[i]);
                        var pc = new Vortice.Mathematics.Color(c.R, c.G, c.B, (byte)0);
                        newC[i] = (uint)pc.ToRgba();
                    }
                }

                var r0 = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(currentSelectedObject);
                if (r0 != null)
                {
                    r0.UpdateVertexBuffer(newC);
                    r0.HasTransparentVertex = false;
                }

                var truncate = r.IDs.Take(MaxAbutmentSuggestions).ToArray();

                await _ids.UIAddRangeAsync(truncate);
                uint id = truncate.FirstOrDefault();
                await Adapter.SetSelectedItemAsync(id, false, false);
                await AbutmentDetectedAsync(currentSelectedObject, id);
                await FlipToMeshAsync(id);
            }
        }

        /// <summary>
        /// Clears the vertex colours of the given jaw unless it is Null, returns to selection mode,
        /// and empties the candidate list.
        /// </summary>
        private async Task NoSelectionCompleteAsync(eDentalObject o)
        {
            if (!o.IsNull())
            {
                var r = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(o);
                if (r != null)
                {
                    r.UpdateVertexBuffer(null);
                    r.HasTransparentVertex = false;
                }
            }

            ShowSelectAbutmentMode.Set(true);
            ShowEditMode.Set(false);

            ShowFinishMode.Set(false);

            await _ids.UIClearAsync();
        }

        /// <summary>
        /// Removes only the meshes and the abutment handle; the modes and the candidate list are
        /// kept.
        /// </summary>
        private async Task NoSelectionLightAsync()
        {
            await DestroyMainRendererAsync();

            await DestroyPreviewRendererAsync();

            _selectedAHandle = null;
        }

        /// <summary>
        /// Reloads the side preview for the working abutment and does nothing when none is set.
        /// </summary>
        public async Task Update3DPreviewAsync()
        {
            var fn = _selectedAbutment?.FileName;
            if (fn != null)
            {
                await Update3DPreviewViewer(fn, _selectedAbutment.AxisAsymmetric);
            }
        }

        public void SetContextPanel(D3DApp p)
        {
            _customView = p;
        }

        /// <summary>
        /// A null object falls back to _selectedH, which is the adapter path. On a library hit, the
        /// combo boxes are filled under _ignore0 and _initialSetup, so the index changes neither
        /// call the handlers nor load a mesh. The mesh is loaded once after the counters drop
        /// again. A miss shows the no-match dialog; a hit enables stencilling.
        /// </summary>
        private async Task AbutmentDetectedAsync(eDentalObject? nDentalObject, uint detectedAbutment)
        {
            nDentalObject ??= _selectedH;

            if (!nDentalObject.HasValue)
            {
                return;
            }
            eDentalObject dentalObject = nDentalObject.Value;

            int d = Interlocked.Increment(ref _lockDetection);
            try
            {
                if (1 == d)
                {
                    string failure = string.Empty;

                    string noMatchingAbutment = Resources.GetString("ErrorNoMatchingAbutment");

                    _selectedAHandle = detectedAbutment;
                    bool success = _toolAbutmentsLibrary.TryGetValue(detectedAbutment, out Abutment abutment);
                    if (success)
                    {
                        Interlocked.Increment(ref _ignore0);
                        try
                        {
                            Interlocked.Increment(ref _initialSetup);

                            _selectedAbutment = abutment.Copy();

                            CanStencil.Set(false);

                            ShowSelectAbutmentMode.Set(false);
                            ShowEditMode.Set(true);

                            // Library entries that share the detected abutment's ScrewSystem
                            // property; all three lists are derived from them.
                            var screwSystem = _toolAbutmentsLibrary.Where(o => o.Value.ScrewSystem == abutment.ScrewSystem).ToList();

                            await ImplantDiameters.UIAddRangeAsync(screwSystem.Select(o => o.Value.ImplantDiameter).Distinct());

                            await AbutmentDiameters.UIAddRangeAsync(GetAbutmentDiameters(screwSystem, abutment.ImplantDiameter));

                            await AbutmentHeights.UIAddRangeAsync(GetAbutmentHeights(screwSystem, abutment.ImplantDiameter, abutment.EPDiameter));

                            await SelectedIndexAbutmentHeight.SetAsync(_abutmentHeightHelper.GetIndex(value: abutment.GingivaHeight), false, false);
                            await SelectedIndexAbutmentDiameter.SetAsync(_abutmentDiameterHelper.GetIndex(value: abutment.EPDiameter), false, false);
                            await SelectedIndexImplantDiameter.SetAsync(_implantDiameterHelper.GetIndex(value: abutment.ImplantDiameter), false, false);

                            // Likelihoods are recomputed for every library entry before
                            // _abutmentSelection exposes them.
                            await UpdateLikelihoodsAsync();

                            await ScrewSystem.SetAsync(abutment.ScrewType.AsEnum<ScrewSystems>() ?? ScrewSystems.Undefined, false, false);

                            _abutmentSelection.Set(abutment);

                            _abutment = abutment.DisplayName;
                            _implantDiameter = abutment.ImplantDiameter;
                            _reliability = abutment.Reliability;

                            // The switch list is filled only for abutments that support it. The
                            // index is the abutment's own diameter there, or -1 if it is absent.
                            if (abutment.PlatformSwitch)
                            {
                                var results = screwSystem.Where(x => x.Value.PlatformSwitch).Select(x => x.Value.ImplantDiameter).Distinct().ToArray();
                                await PlatformSwitchImplantDiameter.UIAddRangeAsync(results);
                                await SelectedIndexPlatformSwitchImplantDiameter.SetAsync(results.IndexOf(abutment.ImplantDiameter));
                            }

                            // Tooth and jaw are saved here because
                            // InnerLoadAndEvaluateAbutmentAsync refuses to load without them.
                            _selectedID2 = CurrentSelectedTooth.Value;
                            _selectedH = dentalObject;

                            await AbutmentCollection.Instance.LoadMarkerAsync(CurrentSelectedTooth.Value, abutment.ImplantDiameter,
                                abutment.GingivaHeight, abutment.Code, abutment.ZalnotorLibrary, abutment.ScanBodyFor3ShapeExport, dentalObject);

                            await UpdateComponentList();
                        }
                        finally
                        {
                            Interlocked.Decrement(ref _ignore0);
                            Interlocked.Decrement(ref _initialSetup);
                        }

                        // Runs after the finally block, so _initialSetup is back down and
                        // ReplaceAbutmentAsync actually loads and fits the mesh.
                        await ReplaceAbutmentAsync();

                        await Update3DPreviewViewer(abutment.FileName, abutment.AxisAsymmetric);
                    }
                    else
                    {
                        failure = noMatchingAbutment;
                    }

                    if (!string.IsNullOrWhiteSpace(failure))
                    {
                        await MainViewModel.InformationDialogByResource("Encode_DisplayName", failure);
                    }
                    else
                    {
                        CanStencil.Set(true);
                    }
                }
            }
            finally
            {
                // Decrementing in finally keeps a failed detection from blocking every later one.
                Interlocked.Decrement(ref _lockDetection);
            }
        }

        /// <summary>
        /// Example: entries (implant 40, EP 45), (40, 50), (35, 45) with id 40 give [45, 50]. A
        /// null id matches nothing and gives an empty list.
        /// </summary>
        private static List<uint> GetAbutmentDiameters(List<KeyValuePair<uint, Abutment>> abs, int? id)
        {
            return abs.Where(o => o.Value.ImplantDiameter == id).Select(o => o.Value.EPDiameter).Distinct().OrderBy(o => o).ToList();
        }

        /// <summary>
        /// Same as above, further filtered by EP diameter, and returns distinct sorted gingiva
        /// heights.
        /// </summary>
        private static List<int> GetAbutmentHeights(List<KeyValuePair<uint, Abutment>> abs, int? id, uint? ad)
        {
            return abs.Where(o => o.Value.ImplantDiameter == id && o.Value.EPDiameter == ad).Select(o => o.Value.GingivaHeight).Distinct().OrderBy(o => o).ToList();
        }

        /// <summary>
        /// Loads the library file as an unowned mesh and marks it not to be saved. In the side
        /// panel it hides the other objects, translates by minus the centroid, and rotates the
        /// abutment's axis onto +Y. A failed load shows the library error dialog.
        /// </summary>
        private async Task Update3DPreviewViewer(string fileName, AxisAsymmetric axis)
        {
            var f = await ToolBox.GetFileOfLibrary(fileName);

            await DestroyPreviewRendererAsync();
            _customHandle = (await CoreTools.SetMeshEx(f, App.Current.D3DMain.GeometryManager, eDentalObject.Null, true, true, false).WaitUntilFinishedAndGetResult()).GetValueOrDefault();

            if (!_customHandle.IsNull())
            {
                await CoreTools.DoNotSave([_customHandle]).WaitUntilFinished();

                var ctx = _customView;
                if (ctx != null)
                {
                    await ctx.ShowHideAllObjectsAsync(false);

                    ctx.ToCenterOverride = Vector3.Zero;
                    var r = await ctx.FetchObjectAsync(_customHandle);
                    if (r != null)
                    {
                        r.CurrentMoveWorld = Matrix4x4.CreateTranslation(-r.Centroid) *
                            RendererBase.RotateFromTo(new Vector3(axis.X, axis.Y, axis.Z), Vector3.UnitY, false);
                    }

                    await (r?.RefreshToStyle(null)).AwaitIfNonNull();
                }
            }
            else
            {
                await MainViewModel.InformationDialogByResources("ErrorLoadAbutmentFromLibraryTitle", "ErrorLoadAbutmentFromLibrary");
            }
        }

        /// <summary>
        /// FirstOrDefault on the dictionary returns a default pair with key 0 when no tooth is
        /// open, and ContainsKey(0) detects that. Otherwise it selects the tooth, takes screw type,
        /// name and reliability from its entry (or from the working abutment), and loads the
        /// marker. The view is switched when starting from 0 or crossing between jaws.
        /// </summary>
        private async Task<bool> editNextToothAsync()
        {
            var collection = AbutmentCollection.Instance.ToolToothList;
            if (collection.Any())
            {
                var current = CurrentSelectedTooth.Value;

                var nextTooth = collection.FirstOrDefault(o => !o.Value.Handled && !o.Value.Skipped);
                if (!collection.ContainsKey(nextTooth.Key))
                {
                    CurrentSelectedTooth.Set(0);
                    return false;
                }

                CurrentSelectedTooth.Set(nextTooth.Key);
                var newType = collection[nextTooth.Key]?.ScrewType ?? _selectedAbutment?.ScrewType;
                await ScrewSystem.SetAsync(newType.AsEnum<ScrewSystems>() ?? ScrewSystems.Undefined, false, false);
                _abutment = collection[nextTooth.Key]?.DisplayName ?? _selectedAbutment?.DisplayName;
                _reliability = collection[nextTooth.Key]?.Reliability ?? _selectedAbutment?.Reliability;

                if (collection[nextTooth.Key] is ToothListElement t && !t.Handled && _selectedAbutment != null)
                {
                    _selectedID2 = CurrentSelectedTooth.Value;

                    await AbutmentCollection.Instance.LoadMarkerAsync(CurrentSelectedTooth.Value, _selectedAbutment.ImplantDiameter,
                        _selectedAbutment.GingivaHeight, _selectedAbutment.Code, _selectedAbutment.ZalnotorLibrary,
                        _selectedAbutment.ScanBodyFor3ShapeExport, eDentalObject.Null);
                }

                if ((current == 0) || (Tooth.GetIsOnUpperJaw(current) && !Tooth.GetIsOnUpperJaw(nextTooth.Key))
                    || ((!Tooth.GetIsOnUpperJaw(current)) && Tooth.GetIsOnUpperJaw(nextTooth.Key)))
                {
                    await updateJawVisibilityOnRendererAsync(nextTooth.Key);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the current tooth Handled unless it was skipped, and stores screw system, name and
        /// reliability on its entry. It then clears all selection state and meshes. Stand-alone
        /// mode goes back to the overview; otherwise it edits the next open tooth or, when none is
        /// left, checks the skipped teeth.
        /// </summary>
        private async Task GoToNextToothAsync()
        {
            var collection = AbutmentCollection.Instance.ToolToothList;

            int tooth = CurrentSelectedTooth.Value;
            var t = collection.ContainsKey(tooth) ? collection[tooth] : null;

            if (t != null)
            {
                if (!t.Skipped)
                {
                    t.Handled = true;

                    if (IsStandAloneMode.Value)
                    {
                        var vmTooth = await TeethOverviewVM.ToothList.FirstOrDefaultAsync(o => (int)o.Number.Value == tooth);
                        vmTooth?.Handled.Set(ToothSchemaBase.EHandled.Handled);
                    }
                }
                t.ScrewType = ScrewSystem.Value.ToString();
                t.DisplayName = _abutment;
                t.Reliability = _reliability;
            }

            _selectedAHandle = null;
            _selectedAbutment = null;
            _selectedID2 = null;
            _selectedH = null;

            ShowEditMode.Set(false);
            await NoSelectionLightAsync();
            await NoSelectionCompleteAsync(eDentalObject.Null);

            if (IsStandAloneMode.Value)
            {
                CurrentSelectedTooth.Set(0);
                _selectedToothIndex = null;

                await TeethOverviewVM.ClearSelectionAsync();

                ShowSelectAbutmentMode.Set(true);
                ShowFinishMode.Set(false);

                var app = App.Current.D3DMain;
                app.SetViewProjection(OverviewView);

                await app.RefreshStyleOfGroupAsync(eDentalObject.Upper);
                await app.RefreshStyleOfGroupAsync(eDentalObject.Lower);
            }
            else
            {
                bool newR = collection.Any(o => !o.Value.Handled && !o.Value.Skipped);

                ShowSelectAbutmentMode.Set(newR);
                ShowFinishMode.Set(!newR);

                if (newR)
                {
                    await editNextToothAsync();
                }
                else
                {
                    await CheckSkippedTeethAsync();
                }
            }
        }

        /// <summary>
        /// No skipped teeth: sets the finished text and a denial dialog with a null message. Palm
        /// notation: opens a dialog listing the teeth, where Edit raises a confirmation that
        /// reopens them and anything else moves to the next step. Other notations build a text,
        /// e.g. "14, 25" with the trailing ", " cut, left empty in demo mode, using plural
        /// resources when more than one tooth is listed.
        /// </summary>
        private async Task CheckSkippedTeethAsync()
        {
            var collection = AbutmentCollection.Instance.ToolToothList;

            if (!collection.Any(o => o.Value.Skipped))
            {
                FinishText.Set(Resources.GetString("Wizard_SelectAbutment_AbutmentListFinished"));

                setDenialDialog(new UIMessage()
                {
                    Message = null,
                });
            }
            else
            {
                var dn = DentalNotationDataService.Instance;
                var teethlist = collection.Where(o => o.Value.Skipped).ToList();
                if (dn.CurrentDentalNotation.Value != null && dn.CurrentDentalNotation.Value.DisplayInformation.Equals("Palm", StringComparison.OrdinalIgnoreCase))
                {
                    var teeth = new List<Tooth>();
                    foreach (var tooth in teethlist)
                    {
                        var t = new Tooth()
                        {
                            Number = tooth.Key,
                            NumberHasBorder = true
                        };
                        t.ShiftedName.Set(dn.DentalTranslations?[tooth.Key]);
                        teeth.Add(t);
                    }
                    var (dialogResult, _) = await AsyncTasks.ShowDialogReturnResultAsync(() => new EncodeMissingTeethDetectiosMessageDialog(teeth),
                        d => d.Result, null);
                    var result = dialogResult;
                    switch (result)
                    {
                        case EncodeMissingTeethDetectiosMessageDialog.EResult.Edit:
                            await StepSequence.UIConfirmationEvent.InvokeAsync(new UIConfirmationMessage()
                            {
                                GotoNextStep = false
                            });
                            break;

                        case EncodeMissingTeethDetectiosMessageDialog.EResult.Cancel:
                        default:
                            await StepSequence.Instance.GotoNextStepAsync();
                            break;
                    }
                }
                else
                {
                    var skippedTeeth = new StringBuilder();
                    foreach (var tooth in teethlist)
                    {
                        string translatedNr = dn.DentalTranslations != null ? dn.DentalTranslations[tooth.Key] : tooth.Key.ToString();
                        skippedTeeth.Append(translatedNr).Append(", ");
                    }
                    string teethS = string.Empty;

                    if (!string.IsNullOrEmpty(skippedTeeth.ToString()) && !AllViewModels.IsDemoMode.Value)
                    {
                        teethS = skippedTeeth.ToString().Substring(0, skippedTeeth.Length - 2);
                    }

                    string messageS;
                    string titleS;
                    if (teethlist.Count > 1)
                    {
                        messageS = Resources.GetString("Wizard_SelectAbutment_AbutmentListSkippedPlural", teethS);
                        titleS = Resources.GetString("Wizard_SelectAbutment_AbutmentListSkipQuestionPlural");
                    }
                    else
                    {
                        messageS = Resources.GetString("Wizard_SelectAbutment_AbutmentListSkippedSingular", teethS);
                        titleS = Resources.GetString("Wizard_SelectAbutment_AbutmentListSkipQuestionSingular");
                    }

                    FinishText.Set(messageS);

                    setDenialDialog(new UIMessage()
                    {
                        Message = messageS,
                        Title = titleS
                    });
                }
            }
        }

        /// <summary>
        /// Trace: tooth 36 is above 28, so the Upper group and DOWN_JAW_22 are restyled, and it is
        /// not below 31, so the view is Lingual. Tooth 15 restyles Lower and DOWN_JAW_21 and uses
        /// Buccal.
        /// </summary>
        private async Task updateJawVisibilityOnRendererAsync(int selectedTooth)
        {
            _selectedToothIndex = selectedTooth;

            var app = App.Current.D3DMain;
            await app.RefreshStyleOfGroupAsync(selectedTooth > 28 ? eDentalObject.Upper : eDentalObject.Lower);
            await app.RefreshStyleOfAsync(selectedTooth > 28 ? eDentalObject.DOWN_JAW_22 : eDentalObject.DOWN_JAW_21);

            if (selectedTooth < 31 && selectedTooth > 0)
            {
                app.SetViewProjection(D3DApp.EViewProjection.Buccal);
            }
            else
            {
                app.SetViewProjection(D3DApp.EViewProjection.Lingual);
            }
        }

        /// <summary>
        /// Skipped during detection setup. Otherwise the slider is reset to 0 before loading, so a
        /// new abutment starts unrotated.
        /// </summary>
        private async Task ReplaceAbutmentAsync()
        {
            if (_initialSetup != 0)
                return;

            using (_ = new RegionByResource("Message_Abutment_Load", false))
            {
                await _rotationParameter.SetValueAsync(0f, true);
                await LoadAndEvaluateAbutmentAsync(_rotationParameter.Value);
            }
        }

        private async Task RotationSliderValueChangedAsync()
        {
            using (_ = new RegionByResource("MessageHistoryItem_Load", false))
            {
                await RotateAbutmentAsync();
            }
        }

        /// <summary>
        /// The handle is taken once at the start, so the rotation applies to the mesh that existed
        /// when the call began. Transform and colours change together under the lock.
        /// </summary>
        private async Task RotateAbutmentAsync()
        {
            var h = _mainHandle;
            if (h.IsNull())
                return;

            var result = await ToolBox.RotateAbutmentAsync(_rotationParameter.Value, _toolPose, h);

            lock (_lockRotation)
            {
                var r = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(h);
                r.SetWorldTransform(result.M);
                SetFalseColors(r, result.MeshValues);
            }
        }

        /// <summary>
        /// Abutment diameter changed: the heights are rebuilt for the current implant and abutment
        /// diameter. If the old height is not in the new list, the first entry is selected (the
        /// value 0 when the list is empty). Then the library match is re-run.
        /// </summary>
        private async Task ComboboxValueChanged1Async()
        {
            if (_ignore0 != 0)
                return;

            Interlocked.Increment(ref _ignore0);
            try
            {
                string screwSystem = ScrewSystem.Value.ToString();
                var systemAbs = _toolAbutmentsLibrary.Where(o => string.Equals(o.Value.ScrewType, screwSystem, StringComparison.OrdinalIgnoreCase)).ToList();

                var abutmentHeights = GetAbutmentHeights(systemAbs, _implantDiameterHelper.GetNullableValue(), _abutmentDiameterHelper.GetNullableValue());
                await AbutmentHeights.UIAddRangeAsync(abutmentHeights);
                if (abutmentHeights.IndexOf(x => x == _abutmentHeightHelper.GetNullableValue()) == -1)
                {
                    await SelectedIndexAbutmentHeight.SetAsync(_abutmentHeightHelper.GetIndex(abutmentHeights.FirstOrDefault()), false, false);
                }

                await CallbackCoreAsync();
            }
            finally
            {
                Interlocked.Decrement(ref _ignore0);
            }
        }

        /// <summary>
        /// Implant diameter changed: diameters and then heights are rebuilt in that order, because
        /// the height list depends on the chosen abutment diameter. Each keeps its value when still
        /// available.
        /// </summary>
        private async Task ComboboxValueChanged2Async()
        {
            if (_ignore0 != 0)
                return;

            Interlocked.Increment(ref _ignore0);
            try
            {
                string screwSystem = ScrewSystem.Value.ToString();
                var systemAbs = _toolAbutmentsLibrary.Where(o => string.Equals(o.Value.ScrewType, screwSystem, StringComparison.OrdinalIgnoreCase)).ToList();

                var abutmentDiameters = GetAbutmentDiameters(systemAbs, _implantDiameterHelper.GetNullableValue());
                await AbutmentDiameters.UIAddRangeAsync(abutmentDiameters);
                if (abutmentDiameters.IndexOf(x => x == _abutmentDiameterHelper.GetNullableValue()) == -1)
                {
                    await SelectedIndexAbutmentDiameter.SetAsync(_abutmentDiameterHelper.GetIndex(abutmentDiameters.FirstOrDefault()), false, false);
                }

                var abutmentHeights = GetAbutmentHeights(systemAbs, _implantDiameterHelper.GetNullableValue(), _abutmentDiameterHelper.GetNullableValue());
                await AbutmentHeights.UIAddRangeAsync(abutmentHeights);
                if (abutmentHeights.IndexOf(x => x == _abutmentHeightHelper.GetNullableValue()) == -1)
                {
                    await SelectedIndexAbutmentHeight.SetAsync(_abutmentHeightHelper.GetIndex(abutmentHeights.FirstOrDefault()), false, false);
                }

                await CallbackCoreAsync();
            }
            finally
            {
                Interlocked.Decrement(ref _ignore0);
            }
        }

        /// <summary>
        /// Height changes need no list update, only the match, still guarded by _ignore0.
        /// </summary>
        private async Task ComboboxValueChanged3Async()
        {
            if (_ignore0 != 0)
                return;

            Interlocked.Increment(ref _ignore0);
            try
            {
                await CallbackCoreAsync();
            }
            finally
            {
                Interlocked.Decrement(ref _ignore0);
            }
        }

        /// <summary>
        /// The legend is cleared first. The first library entry matching height, EP diameter,
        /// implant diameter and screw system (ignoring case) is taken, and the mesh is reloaded
        /// only when its key differs from the current one. No match clears the selection, removes
        /// the meshes and warns. The components are rebuilt either way.
        /// </summary>
        private async Task CallbackCoreAsync()
        {
            SetFalseColors(null, null);

            uint? ad = _abutmentDiameterHelper.GetNullableValue();
            int? ah = _abutmentHeightHelper.GetNullableValue();
            int? id = _implantDiameterHelper.GetNullableValue();

            string screwSystem = ScrewSystem.Value.ToString();

            var abutments = _toolAbutmentsLibrary.Where(o => o.Value.GingivaHeight == ah && o.Value.EPDiameter == ad && o.Value.ImplantDiameter == id && string.Equals(o.Value.ScrewType, screwSystem, StringComparison.OrdinalIgnoreCase)).ToList();
            if (abutments.Any())
            {
                var abutment = abutments.First();

                bool abutmentChanged = abutment.Key != _selectedAHandle;

                await UpdateSelectedAbutmentAsync(abutment);

                if (abutmentChanged)
                {
                    await ReplaceAbutmentAsync();
                }
            }
            else
            {
                _abutmentSelection.Set(null);

                await NoSelectionLightAsync();

                await MainViewModel.InformationDialogByResources("Encode_MissingAbutmentTitle", "Encode_MissingAbutmentText");
            }

            await UpdateComponentList();
        }

        /// <summary>
        /// Copies the chosen entry into the existing working abutment, or a new one, rather than
        /// replacing it. It rebuilds the platform-switch list for the same screw system, refreshes
        /// the preview, and reloads the marker with no jaw object.
        /// </summary>
        private async Task UpdateSelectedAbutmentAsync(KeyValuePair<uint, Abutment> abutment)
        {
            _selectedID2 = CurrentSelectedTooth.Value;

            var abutmentF = _selectedAbutment ??= new Abutment();
            var abutmentValue = abutment.Value;
            abutmentValue.CopyTo(abutmentF);
            _selectedAbutment = abutmentF;
            _selectedAHandle = abutment.Key;

            _abutmentSelection.Set(abutmentValue);
            _implantDiameter = abutmentValue.ImplantDiameter;

            var results = _toolAbutmentsLibrary.Where(x => x.Value.ScrewSystem == abutmentValue.ScrewSystem && x.Value.PlatformSwitch).Select(x => x.Value.ImplantDiameter).Distinct().ToArray();
            await PlatformSwitchImplantDiameter.UIAddRangeAsync(results);
            await SelectedIndexPlatformSwitchImplantDiameter.SetAsync(results.IndexOf(abutmentValue.ImplantDiameter));

            await Update3DPreviewViewer(abutmentValue.FileName, abutmentValue.AxisAsymmetric);

            await AbutmentCollection.Instance.LoadMarkerAsync(CurrentSelectedTooth.Value, _selectedAbutment.ImplantDiameter,
                _selectedAbutment.GingivaHeight, _selectedAbutment.Code, _selectedAbutment.ZalnotorLibrary, _selectedAbutment.ScanBodyFor3ShapeExport, eDentalObject.Null);
        }

        /// <summary>
        /// Only a confirmation that stays in this step is handled here. It clears every Skipped
        /// flag so those teeth are offered again, then returns to selection.
        /// </summary>
        private async Task StepSequence_UIConfirmationMessageAsync(UIConfirmationMessage e)
        {
            var collection = AbutmentCollection.Instance.ToolToothList;
            if (!e.GotoNextStep)
            {
                var missingTeeth = collection.Where(o => o.Value.Skipped);
                foreach (var tooth in missingTeeth)
                {
                    tooth.Value.Skipped = false;
                }
                ShowEditMode.Set(false);
                ShowSelectAbutmentMode.Set(true);
                ShowFinishMode.Set(false);
                await editNextToothAsync();
            }
        }

        /// <summary>
        /// Edit mode saves and hides the wizard image; leaving edit mode restores the saved one.
        /// </summary>
        private void ShowAndHideWizardContentImage()
        {
            if (ShowEditMode.Value)
            {
                _currentContentImage = WizardImagePath.Value;
                WizardImagePath.Set(null);
            }
            else
            {
                WizardImagePath.Set(_currentContentImage);
            }
        }

        public IRelayCommand ResetRotationCommand { get; }

        public IRelayCommand StencilCommand { get; }

        public IRelayCommand SkipCommand { get; }

        public IRelayCommand FineAlignAbutmentCommand { get; }

        /// <summary>
        /// After the slider is reset, the default pose is applied directly.
        /// </summary>
        private async Task ResetRotationImplAsync()
        {
            await _rotationParameter.ResetToDefaultAsync();
            await RotateAbutmentAsync();
        }

        /// <summary>
        /// Refits the pose for the current candidate id. A null fit keeps the previous pose, and
        /// the slider rotation is then reapplied.
        /// </summary>
        private async Task ApplyFineAlignAbutmentImplAsync()
        {
            var h = _mainHandle;
            if (h.IsNull())
                return;
            uint? selectedAHandle = _selectedAHandle;
            if (!selectedAHandle.HasValue)
                return;
            _toolPose = await ToolBox.FitAbutmentAsync(selectedAHandle.Value, h) ?? _toolPose;
            await RotateAbutmentAsync();
        }

        /// <summary>
        /// Needs a mesh, a tooth and a selection. The order matters: the marker is placed and the
        /// cut made with the current pose and rotation; the article lookup runs before
        /// GoToNextToothAsync clears _selectedAbutment; the cascade values are read before clearing
        /// the component resets them. The history entry and the slider reset come last.
        /// </summary>
        private async Task StencilAbutmentImplAsync()
        {
            var h = _mainHandle;
            if (h.IsNull())
                return;
            int selectedID = CurrentSelectedTooth.Value;
            if (selectedID == 0)
                return;
            var a = _abutmentSelection.Value;
            if (a == null)
                return;

            using (_ = new RegionByResource("Message_Abutment_Stencil", false))
            {
                await MarkerPositioningAsync(_rotationParameter.Value, selectedID, _toolPose);

                var jaw = Dental.VisLib.Extensions.GetJawMeshFromTooth(selectedID);

                await ToolBox.CutOutAbutmentAsync(selectedID, h, jaw, _toolPose,
                    _rotationParameter.Value, DeviationScale);

                _abutmentVisible = false;

                await App.Current.D3DMain.RefreshStyleOfAsync(h);

                AbutmentCollection.Instance.SetComponentAndArticleNr(selectedID, SelectedComponent.Value,
                    GetSelectedComponentAbutmentInfo().ArticleNumber);

                if (PlatformSwitched.Value)
                {
                    AbutmentCollection.Instance.SetPlatformSwitched(selectedID, _platformSwitchHelper.GetValue());
                }

                if (ShowImplantPositionSpecificParams.Value)
                {
                    AbutmentCollection.Instance.SetExocadSpecificParams(selectedID, SelectedLibrary.Value?.Name,
                        SelectedImplantType.Value?.Keyword, SelectedImplantType.Value?.Material, SelectedImplantSubType.Value?.Keyword);
                }

                await SelectedComponent.SetAsync(null);

                await NoSelectionLightAsync();

                await NoSelectionCompleteAsync(eDentalObject.Null);

                await GoToNextToothAsync();

                await HistoryManager.AddHistoryItemAsync(this, Dental.Utils.Extensions.FormatResourceStringWithValues("Encode_SelectAbutment_Stencil", new float[] { selectedID }, null));

                await _rotationParameter.ResetToDefaultAsync();
            }

            CanStencil.Set(false);
        }

        /// <summary>
        /// The look direction is the abutment's local Z. A direction found within 50 around the
        /// point moves the centroid and uses a label offset of 4; otherwise it uses +Y and an
        /// offset of 10. The side vector is made perpendicular to the look direction and negated.
        /// The upper jaw flips the frame. mp1 shifts, scales by 0.015 and offsets the text; pBack
        /// adds a 180° turn about Y.
        /// </summary>
        internal async Task AnnotateAbutmentInfoOnJawMeshAsync(eDentalObject h, eDentalObject jaw, Matrix4x4 abutmentM, string annotation)
        {
            var centroid = abutmentM.Translation;
            var lookDir = Vector3.UnitZ;
            lookDir = Vector3.TransformNormal(lookDir, abutmentM).PatchedNormalize();
            int dirSign = 4;
            var around = await ToolBox.GetDirectionVectorAroundPoint(jaw, centroid, 50, lookDir);
            var vecToV = Vector3.UnitY;
            if (around != null)
            {
                vecToV = around.Item1;
                centroid = around.Item2;
            }
            else
            {
                dirSign = MaxAbutmentSuggestions;
            }
            // Removes the part of vecToV along lookDir, so the two are perpendicular before
            // normalising.
            vecToV -= lookDir * Vector3.Dot(lookDir, vecToV);
            vecToV = vecToV.PatchedNormalize();
            vecToV = -vecToV;

            var vecOrt = Vector3.Cross(vecToV, lookDir).PatchedNormalize();

            int flipSign = 1;
            if (h.IsUpper())
            {
                flipSign = -1;
            }

            var mp1 = Matrix4x4.CreateTranslation(new Vector3(0, 0, -12)) *
                      Matrix4x4.CreateScale(0.015f) *
                      Matrix4x4.CreateTranslation(new Vector3(0, flipSign * dirSign, 0));

            // Rows of a frame: side, negated look direction, up vector, with the centroid as
            // origin.
            var mp2 = Matrix4x4.Identity;
            mp2.SetRow1(new Vector4(vecOrt * flipSign, 0f));
            mp2.SetRow2(new Vector4(-lookDir * flipSign, 0f));
            mp2.SetRow3(new Vector4(vecToV, 0f));
            mp2.SetRow4(new Vector4(centroid, 1));

            var pFront = mp1 * mp2;
            var pBack = mp1 * Matrix4x4.CreateRotationY(MathF.PI) * mp2;

            await ToolBox.AnnotateMeshAsync(jaw, pFront, pBack, annotation ?? "", 48.0f, 24.0f);
        }

        /// <summary>
        /// Keeps library entries of this screw system, sorted by radius and then code likelihood,
        /// both descending. The best one sets the diameter and height lists and the indices and
        /// becomes the selection. An empty system yields a default pair whose null Value gives
        /// empty lists, so all indices are set to -1.
        /// </summary>
        private async Task SetScrewSystemImplAsync()
        {
            string screwSystemValue = ScrewSystem.Value.ToString();
            var screwSystem = _toolAbutmentsLibrary.Where(o => string.Equals(o.Value.ScrewType, screwSystemValue, StringComparison.OrdinalIgnoreCase)).ToList();

            Interlocked.Increment(ref _ignore0);
            try
            {
                //Update implant diameter
                await ImplantDiameters.UIAddRangeAsync(screwSystem.Select(o => o.Value.ImplantDiameter).Distinct());
                var abutments = screwSystem.OrderByDescending(o => o.Value.LikeliHoodRadius).ThenByDescending(o => o.Value.LikeliHoodCode).ToList();
                {
                    var abutment = abutments.FirstOrDefault();

                    await AbutmentDiameters.UIAddRangeAsync(GetAbutmentDiameters(abutments, abutment.Value?.ImplantDiameter));
                    await AbutmentHeights.UIAddRangeAsync(GetAbutmentHeights(abutments, abutment.Value?.ImplantDiameter, abutment.Value?.EPDiameter));
                }

                if (abutments.Any())
                {
                    var abutment = abutments.First();
                    await SelectedIndexAbutmentDiameter.SetAsync(_abutmentDiameterHelper.GetIndex(abutment.Value.EPDiameter), false, false);
                    await SelectedIndexAbutmentHeight.SetAsync(_abutmentHeightHelper.GetIndex(abutment.Value.GingivaHeight), false, false);
                    await SelectedIndexImplantDiameter.SetAsync(_implantDiameterHelper.GetIndex(abutment.Value.ImplantDiameter), false, false);

                    await UpdateSelectedAbutmentAsync(abutment);
                    await ReplaceAbutmentAsync();
                }
                else //Reset the other comboBoxes because no abutment could be selected
                {
                    await SelectedIndexAbutmentDiameter.SetAsync(-1, false, false);
                    await SelectedIndexAbutmentHeight.SetAsync(-1, false, false);
                    await SelectedIndexImplantDiameter.SetAsync(-1, false, false);
                }

                await UpdateComponentList();
            }
            finally
            {
                Interlocked.Decrement(ref _ignore0);
            }
        }

        /// <summary>
        /// Marking the tooth Skipped first makes GoToNextToothAsync leave it unhandled.
        /// </summary>
        private async Task SkipToothImplAsync()
        {
            int selectedID = CurrentSelectedTooth.Value;
            if (selectedID == 0)
                return;
            AbutmentCollection.Instance.ToolToothList[selectedID].Skipped = true;
            await GoToNextToothAsync();
            await HistoryManager.AddHistoryItemAsync(this, Dental.Utils.Extensions.FormatResourceStringWithValues("Encode_SelectAbutment_Skip", new float[] { selectedID }, null));
        }

        /// <summary>
        /// Runs sequentially for each library entry.
        /// </summary>
        internal async Task UpdateLikelihoodsAsync()
        {
            foreach (var pair in _toolAbutmentsLibrary)
            {
                await ToolBox.CalculateAbutmentLikelihoodAsync(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// With a renderer, it sets up the vertical legend from -0.2 to 0.2 and either clears the
        /// colours (null errors) or maps each error through LegendNormalize before upload. Without
        /// a renderer, it only sets the legend texture id to 0.
        /// </summary>
        public void SetFalseColors(DentalMeshRenderer renderer, float[] perVertexErrors)
        {
            var app = App.Current.D3DMain;
            if (renderer != null)
            {
                app.ColorLegendTextureID = renderer.LookupTextureID = _lookupTextureID;
                app.ColorLegendBounds = D3DApp.DefaultLegendBoundsV;
                app.LegendOrientation = D3DApp.ELegendOrientation.Vertical;
                app.LegendMin = -DeviationScale;
                app.LegendMax = DeviationScale;
                app.LegendBias = 0.0;
                app.LegendScale = 1.0;
                app.LegendTitle = Resources.GetString("Value_AbutmentDeviation");
                app.LegendUnit = Resources.GetString("Unit_MM");

                if (perVertexErrors == null)
                {
                    renderer.UpdateVertexBuffer(null);
                    renderer.HasTransparentVertex = false;
                }
                else
                {
                    var normalized = new float[perVertexErrors.Length];
                    for (int j = 0; j < perVertexErrors.Length; j++)
                    {
                        normalized[j] = (float)app.LegendNormalize(perVertexErrors[j]);
                    }
                    renderer.UpdateVertexBuffer(null, normalized);
                }
            }
            else
            {
                app.ColorLegendTextureID = 0u;
            }
        }

        /// <summary>
        /// Needs a loaded tooth in _selectedID. If the jaw mesh has a non-identity transform, the
        /// abutment matrix is expressed relative to the jaw by multiplying with its inverse. The
        /// slider degrees are applied about Z first, e.g. 90 gives π/2, and both matrices are
        /// stored.
        /// </summary>
        internal async Task MarkerPositioningAsync(float currentRotation, int id, Matrix4x4 abutmentM)
        {
            if (_selectedID is not int selected)
                return;

            var jaw = Dental.VisLib.Extensions.GetJawMeshFromTooth(selected);

            var meshM = await CoreTools.GetTotalTransformAsync(jaw) ?? Matrix4x4.Identity;

            if (!jaw.IsNull() && meshM != Matrix4x4.Identity)
            {
                abutmentM = abutmentM * meshM.InvertM();
            }

            abutmentM = Matrix4x4.CreateRotationZ(currentRotation * MathF.PI / 180) * abutmentM;

            await AbutmentCollection.Instance.SetAbutmentMatrixAsync(id, abutmentM, meshM);
        }

        /// <summary>
        /// After loading, the view is turned so the abutment's Z axis points along screen Z. The
        /// zoom is set from its radius: EP diameter / 2 / 10, e.g. 45 gives 2.25, or 0.05 when none
        /// is chosen. The screen's smaller side is measured in object units. Finally the view is
        /// centred on the fitted pose.
        /// </summary>
        private async Task LoadAndEvaluateAbutmentAsync(float rotation)
        {
            var ret = await InnerLoadAndEvaluateAbutmentAsync(rotation);
            if (ret == null)
            {
                await MainViewModel.InformationDialogByResources("ErrorLoadAbutmentFromLibraryTitle", "ErrorLoadAbutmentFromLibrary");
                return;
            }
            ret.CanBeClicked = false;
            var app = App.Current.D3DMain;

            var direction = Vector3.UnitZ;
            var m = ret.VisibleWorld * app.GetWorld(ret.Position);
            var projV = Vector3.TransformNormal(direction, m).PatchedNormalize();
            app.RotateGlobally(RendererBase.RotateFromTo(projV, Vector3.UnitZ, false), null, true);

            float rad = (float)(_abutmentDiameterHelper.GetNullableValue() ?? 1u) / 2.0F / 10.0F;
            int w = app.Width, h = app.Height;
            int dim = Math.Min(w, h);

            ret.SetMatrixConversion();
            var view = app.FromWorldToScreenZ(ERendererPosition.Global).InvertM();
            var axisScreenSpace = new Vector3(dim, 0, 0);
            var axisObjectSpace = Vector3.TransformNormal(axisScreenSpace, view);
            var distance = axisObjectSpace.Length();
            var zoomF = app.GetZoomFactor() / rad / 4.0F * distance;
            app.SetZoomFactor(zoomF);
            app.GlobalView.CenterToPivotPoint(_rotationPt);
            await app.SetPivotPointAsync(_worldPt);
        }

        /// <summary>
        /// The shared fields are copied once and all four must be set. The jaw type comes from the
        /// clicked object's jaw bits under the LegacyBridge licence, and from the tooth otherwise.
        /// Each load or transform failure returns null. The initial colours show deviations at the
        /// fitted pose and are then replaced by the rotated result.
        /// </summary>
        private async Task<DentalMeshRenderer> InnerLoadAndEvaluateAbutmentAsync(float rotation)
        {
            _abutmentVisible = false;

            eDentalObject? selectedH = _selectedH;
            int? selectedID2 = _selectedID2;
            uint? selectedAHandle = _selectedAHandle;
            Abutment selectedAbutment = _selectedAbutment;
            if (!selectedH.HasValue || !selectedID2.HasValue || !selectedAHandle.HasValue || selectedAbutment == null)
                return null;
            _selectedID = selectedID2;

            var jawType = Resources.AppLicense == ELicense.LegacyBridge
                ? selectedH.Value & (eDentalObject.Upper | eDentalObject.Lower)
                : Dental.VisLib.Extensions.GetJawTypeFromTooth(selectedID2.Value);

            var f = await ToolBox.GetFileOfLibrary(selectedAbutment.FileName);

            await DestroyMainRendererAsync();
            _mainHandle = (await CoreTools.SetMeshEx(f, App.Current.D3DMain.GeometryManager, jawType, true, true, false).WaitUntilFinishedAndGetResult()).GetValueOrDefault();

            if (_mainHandle.IsNull())
                return null;

            var handleEx = StateMachine.Instance.GetHandleExOf(_mainHandle);
            handleEx.AddAttribute("EncodeAbutment");

            if (!await CoreTools.Transform(selectedAbutment.AxisTransform, [_mainHandle], false).WaitUntilFinishedAndReportStatus())
                return null;
            var result = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(_mainHandle);

            var m = await ToolBox.FitAbutmentAsync(selectedAHandle.Value, _mainHandle);
            var pose = _toolPose = m.Value;
            SetFalseColors(result, await ToolBox.ComputeDeviationsAsync(_mainHandle, pose));

            var result2 = await ToolBox.RotateAbutmentAsync(rotation, pose, _mainHandle);
            lock (_lockRotation)
            {
                result.SetWorldTransform(result2.M);
                SetFalseColors(result, result2.MeshValues);
            }

            _abutmentVisible = true;
            await result.RefreshToStyle(new Style());
            var localPt = pose.Translation;
            _rotationPt = Vector3.Transform(localPt, result.World * result.Target.GetRotationSpace(result.Position));
            _worldPt = Vector3.Transform(localPt, result.World);
            return result;
        }

        /// <summary>
        /// Returns false with a dialog when the library or its abutment list is missing. Otherwise
        /// it replaces the article list and lets LoadAbutmentsAsync fill the id dictionary.
        /// </summary>
        internal async Task<bool> RegisterAbutmentLibraryAsync()
        {
            var library = await AbutmentsLib.LoadAsync();
            var abutmentsLib = library?.Abutments;
            if (abutmentsLib == null)
            {
                await MainViewModel.InformationDialogByResources("Encode_NoLibraryTitle", "Encode_NoLibraryMessage");
                return false;
            }
            _toolAbutmentArticles.Clear();
            _toolAbutmentArticles.AddRange(library.AbutmentInfoList);
            return await ToolBox.LoadAbutmentsAsync(abutmentsLib, _toolAbutmentsLibrary);
        }

        // get default view properties for the renderer
        public override Style GetStyle(int slot, eDentalObject o)
        {
            // For slot 0 the lower jaw shows when no tooth is chosen or the tooth is above 28; the
            // upper jaw shows when none is chosen or the tooth is up to 28. Grabbing and
            // identification need a tooth. Only the two-jaw overview rotates the jaws and spreads
            // them apart.
            if (slot == 0)
            {
                bool isElementFront = !_selectedToothIndex.HasValue || _selectedToothIndex.Value <= 28;

                bool isElementBack = !_selectedToothIndex.HasValue || _selectedToothIndex.Value > 28;

                bool isElementVisible = _selectedToothIndex.HasValue;
                var rotationM = Matrix4x4.CreateRotationY(MathF.PI / 2.0f) *
                                Matrix4x4.CreateRotationZ((o.IsUpper() ? 1 : -1) * MathF.PI / 2.0f);
                rotationM.Translation = Vector3.Zero;

                bool hideCentroidAdjustment = !_bothJaws.Value;
                if (o.IsLower())
                {
                    return new Style(isElementBack)
                    {
                        CanGrab = isElementVisible,
                        IdentifyAbutment = isElementVisible,
                        WorldAtCentroid = isElementVisible || hideCentroidAdjustment ? Matrix4x4.Identity : rotationM * Matrix4x4.CreateRotationZ(MathF.PI / 2),
                        GroupSpread = new Tuple<bool, RendererBase[]>(
                            !(isElementVisible || hideCentroidAdjustment),
                            ConvertInputSlotR(0, ETernary.Yes).ToArray())
                    };
                }

                if (o.IsUpper())
                {
                    return new Style(isElementFront)
                    {
                        CanGrab = isElementVisible,
                        IdentifyAbutment = isElementVisible,
                        WorldAtCentroid = isElementVisible || hideCentroidAdjustment ? Matrix4x4.Identity : rotationM * Matrix4x4.CreateRotationZ(MathF.PI / 2) * Matrix4x4.CreateRotationX(MathF.PI),
                        GroupSpread = new Tuple<bool, RendererBase[]>(
                            !(isElementVisible || hideCentroidAdjustment),
                            ConvertInputSlotR(0, ETernary.Yes).ToArray())
                    };
                }
            }
            return base.GetStyle(slot, o);
        }

        /// <summary>
        /// The preview is fully opaque and the main mesh follows _abutmentVisible. Markers take
        /// their world matrix from the collection and link to the jaw's false-colour abutment
        /// renderer. Jaw objects use the 28 split for opacity; an object with both flags takes the
        /// Upper result. When the base style is null, a style referencing the matching jaw is used.
        /// </summary>
        public override Style GetStyle(eDentalObject o)
        {
            var r0 = ConvertInputSlot(0, ETernary.Yes);

            var parent = r0.FirstOrDefault(r => r.IsUpper() == o.IsUpper() && r.IsLower() == o.IsLower());

            var p = base.GetStyle(o) ?? new Style { Reference = parent };

            if ((o == _customHandle) && !o.IsNull())
            {
                p.Opacity = 1f;
                return p;
            }
            
            if (o == _mainHandle)
            {
                p.Opacity = _abutmentVisible ? 1f : 0f;
                return p;
            }

            {
                bool? visibility = null;
                bool? identity = null;
                if (o.HasFlag(eDentalObject.Lower))
                {
                    visibility = (!_selectedToothIndex.HasValue || _selectedToothIndex.Value > 28);

                    identity = o.HasFlag(eDentalObject.LEAP_MOTION_DEVICE);
                }
                if (o.HasFlag(eDentalObject.Upper))
                {
                    visibility = (!_selectedToothIndex.HasValue || _selectedToothIndex.Value <= 28);

                    identity = o.HasFlag(eDentalObject.LEAP_MOTION_DEVICE);
                }

                var marker = AbutmentCollection.Instance.GetMarkerItem(o);
                if (marker != null)
                {
                    return new Style(false)
                    {
                        Reference = 0,
                        World = AbutmentCollection.Instance.GetTransformation(marker.MarkerData.ID),
                        Link2Parent = App.Current.D3DMain.GetRenderer<RendererBase>(Dental.VisLib.Extensions.GetJawTypeFromTooth(marker.MarkerData.ID) 
                            | eDentalObject.LB_Abutment | eDentalObject.M_False_Color)
                    };
                }

                if (visibility != null)
                {
                    p.Opacity = (bool)visibility ? 1f : 0f;
                    p.IdentifyAbutment = identity;
                    if (o.HasFlag(eDentalObject.LEAP_MOTION_DEVICE)) p.CanGrab = true;
                    return p;
                }
            }

            return base.GetStyle(o);
        }

        /// <summary>
        /// In stand-alone mode, a project name is suggested from the loaded jaw files. Showing
        /// subscribes to marker and hit-test events and loads the lookup texture. Hiding undoes
        /// each of these, removes the meshes, resets the modes and selections, and clears spread
        /// and transforms on the input jaws.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            if (IsStandAloneMode.Value)
            {
                var ls = new List<LTSFile>();
                if (AbutmentCollection.Instance.LowerJawFile.Value != null) ls.Add(AbutmentCollection.Instance.LowerJawFile.Value);
                if (AbutmentCollection.Instance.UpperJawFile.Value != null) ls.Add(AbutmentCollection.Instance.UpperJawFile.Value);
                var suggestion = ProjectUtils.GetProjectNameSuggestion(ls, Resources.GetString("Encode_StandAloneProject"));
                DataManager.Instance.AddData(EDataManagerDataType.ProjectName, suggestion);
            }

            var t = App.Current.D3DMain.TextureManager;

            if (show)
            {
                AbutmentCollection.Instance.MarkerChanged.Add(OnMarkerChanged);

                App.Current.D3DMain.EventDispatcher.HitTestResultChangedAsync.Add(OnGrabbedAsync);
                {
                    //setting the LookupTexture once
                    uint[] result = await t.LoadOnceAndGetAsync("AppResources\\icons\\CompleteScheme.png");
                    _lookupTextureID = result.ToSingleId();
                }
            }
            else
            {
                AbutmentCollection.Instance.MarkerChanged.Remove(OnMarkerChanged);

                App.Current.D3DMain.EventDispatcher.HitTestResultChangedAsync.Remove(OnGrabbedAsync);

                t.DeleteAndDispose(ref _lookupTextureID);

                await DestroyMainRendererAsync();
                await DestroyPreviewRendererAsync();

                ShowEditMode.Set(false);
                ShowFinishMode.Set(false);
                ShowSelectAbutmentMode.Set(true);
                await TeethOverviewVM.ClearSelectionAsync();
                await SelectedComponent.SetAsync(null);
                foreach (var r in ConvertInputSlotR(0, ETernary.No))
                {
                    r.Spread = false;
                    r.CurrentMoveWorld = r.World = Matrix4x4.Identity;
                }
            }
        }

        /// <summary>
        /// The field is reset before awaiting, so code running during the destroy already sees
        /// Null. The renderer is disposed from the side panel; DestroyMainRendererAsync does the
        /// same for the main view.
        /// </summary>
        private async Task DestroyPreviewRendererAsync()
        {
            var h = _customHandle;
            _customHandle = eDentalObject.Null;
            if (!h.IsNull())
            {
                await CoreTools.Destroy([h]).WaitUntilFinished();
                var ctx = _customView;
                var r = ctx?.GetRenderer<RendererBase>(h);
                if (r != null)
                {
                    await r.DisposeAsync();
                }
            }
        }

        private async Task DestroyMainRendererAsync()
        {
            var h = _mainHandle;
            _mainHandle = eDentalObject.Null;
            if (!h.IsNull())
            {
                await CoreTools.Destroy([h]).WaitUntilFinished();
                var r = App.Current.D3DMain.GetRenderer<RendererBase>(h);
                if (r != null)
                {
                    await r.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Right clicks and misses are ignored, and a click without a tooth only shows the warning.
        /// Only the two jaw objects DOWN_JAW_22 and DOWN_JAW_21 start detection.
        /// </summary>
        private async Task OnGrabbedAsync(HitTestResult h)
        {
            if (h?.Renderer == null)
                return;

            if (h.Source.IsRightMouseButtonClicked)
                return;

            if (CurrentSelectedTooth.Value == 0)
            {
                ShowToothNotSelectedWarning.Set(true);
                return;
            }

            ShowToothNotSelectedWarning.Set(false);

            {
                var o = h.Renderer.CurrentDentalObject;
                if ((o != eDentalObject.DOWN_JAW_22) && (o != eDentalObject.DOWN_JAW_21))
                    return;
            }

            await DetectAbutmentAsync(h.Renderer.CurrentDentalObject, h);
        }

        /// <summary>
        /// Stand-alone only. Tooth 0 returns to the overview. Otherwise the view switches jaws if
        /// needed, and entries that are neither handled nor skipped are removed. The pressed tooth
        /// is added and selected only if the overview shows it as not handled.
        /// </summary>
        private async Task OnTeethOverviewPressed(int toothNr)
        {
            if (!IsStandAloneMode.Value) return;

            if (toothNr == 0)
            {
                CurrentSelectedTooth.Set(0);
                _selectedToothIndex = null;

                var app = App.Current.D3DMain;
                app.SetViewProjection(OverviewView);
                await app.RefreshStyleOfGroupAsync(eDentalObject.Upper);
                await app.RefreshStyleOfGroupAsync(eDentalObject.Lower);
            }
            else
            {
                if (CurrentSelectedTooth.Value == 0
                    || (Tooth.GetIsOnUpperJaw(CurrentSelectedTooth.Value) && !Tooth.GetIsOnUpperJaw(toothNr))
                    || ((!Tooth.GetIsOnUpperJaw(CurrentSelectedTooth.Value)) && Tooth.GetIsOnUpperJaw(toothNr)))
                {
                    await updateJawVisibilityOnRendererAsync(toothNr);
                }

                var collection = AbutmentCollection.Instance.ToolToothList;
                foreach (var t in collection.Where(o => !o.Value.Handled && !o.Value.Skipped).ToList())
                {
                    collection.Remove(t.Key);
                }

                var vmTooth = await TeethOverviewVM.ToothList.FirstOrDefaultAsync(o => (int)o.Number.Value == toothNr);
                if (vmTooth.Handled.Value == ToothSchemaBase.EHandled.NotHandled)
                {
                    if (!collection.ContainsKey(toothNr))
                    {
                        collection.Add(toothNr, new ToothListElement());
                    }
                    CurrentSelectedTooth.Set(toothNr);
                }
            }
        }

        protected override ObservableCollection<uint> GetAdapterDataOnce() => _ids;

        /// <summary>
        /// Index -1 is ignored. A chosen candidate is evaluated on the jaw saved by detection and
        /// then fitted.
        /// </summary>
        protected override async Task AdapterCallbackImplAsync(uint selValue, int selIndex)
        {
            if (selIndex != -1)
            {
                await AbutmentDetectedAsync(null, selValue);
                await FlipToMeshAsync(selValue);
            }
        }

        /// <summary>
        /// Refits to the candidate id, falling back to the identity pose, and applies it without
        /// rotation.
        /// </summary>
        private async Task FlipToMeshAsync(uint id)
        {
            var h = _mainHandle;

            if (h.IsNull())
                return;

            _toolPose = await ToolBox.FitAbutmentAsync(id, h) ?? Matrix4x4.Identity;
            var result = await ToolBox.RotateAbutmentAsync(0, _toolPose, h);
            lock (_lockRotation)
            {
                var renderer = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(h);
                renderer.SetWorldTransform(result.M);
                SetFalseColors(renderer, result.MeshValues);
            }
        }

        /// <summary>
        /// Index -1 or an unknown id gives the no-selection text, and maxIndex -1 gives the short
        /// form. When the candidate matches the current selection by display name, the index is
        /// shown 1-based, e.g. index 2 of 5 gives 3 and 5. Otherwise the current selection's name
        /// is shown.
        /// </summary>
        protected override string AdapterText(uint selValue, int selIndex, int maxIndex)
        {
            if (selIndex == -1)
                return Resources.GetString("Encode_NoSelection");

            bool success = _toolAbutmentsLibrary.TryGetValue(selValue, out var abutment);
            if (!success)
                return Resources.GetString("Encode_NoSelection");

            if (maxIndex == -1)
                return Resources.GetString("Encode_AbutmentXShort", abutment?.DisplayName ?? string.Empty);

            var currentAbutment = _abutmentSelection.Value;

            if (string.Equals(currentAbutment?.DisplayName, abutment.DisplayName, StringComparison.Ordinal))
            {
                return Resources.GetString("Encode_AbutmentZXOfY", selIndex + 1, maxIndex, abutment.DisplayName);
            }
            return Resources.GetString("Encode_AbutmentX", currentAbutment?.DisplayName ?? string.Empty);
        }

        public override bool AllowReiteration => false;

        public override bool AllowNoSelection => false;

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            await base.RestoreToolStateAsync(e);

            await SyncTeethOverviewVMAsync();
        }

        /// <summary>
        /// Handled takes precedence over Skipped, and teeth missing from the collection are set to
        /// NotHandled.
        /// </summary>
        private async Task SyncTeethOverviewVMAsync()
        {
            var collection = AbutmentCollection.Instance.ToolToothList;
            foreach (var t in await TeethOverviewVM.ToothList.ToListAsync())
            {
                var idx = (int)t.Number.Value;
                if (collection.ContainsKey(idx))
                {
                    var processed = collection[idx];
                    t.Handled.Set(processed.Handled ? ToothSchemaBase.EHandled.Handled : processed.Skipped ? ToothSchemaBase.EHandled.Skipped : ToothSchemaBase.EHandled.NotHandled);
                }
                else
                {
                    t.Handled.Set(ToothSchemaBase.EHandled.NotHandled);
                }
            }
        }
    }
}
