/*
 * Runs the scan-loading step. The user picks upper jaw, lower jaw, vestibular, all-in-one and
 * facial scans, or AutoLoadAsync finds both jaws in a folder, and the step loads, tracks and
 * unloads each one. A pick goes through LoadFileAsync, then LoadMeshAsync, which hands the file to
 * SetMeshEx or SetTexMesh and then re-aligns everything through AlignAsync and AlignCoreAsync. The
 * alignment is kept as pending matrices that SetWorld shows only as renderer World transforms,
 * until ExecuteCoreAsync bakes them into the geometry. Every load and unload is wrapped in
 * DisableButtons and EnableButtons, which share a counter that controls the all-in-one button and
 * the soft screen lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Project;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Managing;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.Managing;
using Dental.CAD.Manager;
using Dental.CAD.History;
using Dental.CAD.LibraryReaders;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using static Dental.CAD.Tools.Tools;
using static Dental.VisLib.Core.Tools;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// Implements IAutoLoad so the step can fill both jaws without a file picker. Manual loads
    /// arrive through LoadFileCommand, whose string parameter is an eDentalObject name.
    /// </summary>
    public class LoadJawsViewModel : LoadSaveViewModel, IAutoLoad
    {
        /// <summary>
        /// IsLowResolution flags a scan whose vertex count is at most this value. A mesh with 70000
        /// vertices gets the warning; one with 70001 does not.
        /// </summary>
        public const int RequiredVertexCount = 70000;

        /// <summary>
        /// Counts the upper, lower and vestibular buttons that have no load or unload in flight. It
        /// starts at 3, and each jaw-group DisableButtons call decrements it. Command3 (all-in-one)
        /// is enabled again only when EnableButtons brings it back to 3, so any single jaw
        /// operation in flight keeps the all-in-one button off.
        /// </summary>
        private int _button3Counter = 3;

        /// <summary>
        /// Set to false at the start of AlignAsync and to true only after AlignCoreAsync returns
        /// without throwing, so a failed alignment leaves it false.
        /// </summary>
        protected readonly Property<bool> Aligned;

        /// <summary>
        /// Holds the result of the formula built in the constructor, which decides whether the
        /// loaded meshes are enough for the current mode.
        /// </summary>
        protected readonly Property<bool> AllMeshes;

        /// <summary>
        /// Existence properties from the state machine, assigned in the constructor. They follow
        /// loads and unloads without this class setting them.
        /// </summary>
        protected readonly Property<bool> UpperJaw;

        protected readonly Property<bool> LowerJaw;

        protected readonly Property<bool> AllInOne;

        protected readonly Property<bool> Vestibular;

        protected readonly Property<bool> Facial;

        /// <summary>
        /// True in the DistalJig and Bridging app modes. In this mode AllMeshes is satisfied by one
        /// jaw, and loads run the low-resolution check.
        /// </summary>
        public readonly UIPropertyS<bool> ShortenedMode;

        /// <summary>
        /// Computed from the app mode: true in Wizard, DentalTutor and Bridging.
        /// </summary>
        public readonly Property<bool> NeedsBothJawsAndVestibular;

        /// <summary>
        /// Computed as the previous property OR Bridging. Bridging already makes that property
        /// true, so this is true in exactly the same modes.
        /// </summary>
        public readonly Property<bool> NeedsBothJaws;

        /// <summary>
        /// Read from the brand configuration flag "Feature_FacialVis" once, at construction.
        /// </summary>
        public readonly Property<bool> IsFacialVisEnabled;

        /// <summary>
        /// These are ints holding 1 or 0 so the Command*Enabled setters can write them through
        /// AtomicSet and the getters compare with 1. All start enabled.
        /// </summary>
        private int _command0Enabled = 1;

        private int _command1Enabled = 1;

        private int _command2Enabled = 1;

        private int _command3Enabled = 1;

        private int _command4Enabled = 1;

        /// <summary>
        /// True only in ENC mode. When true, a jaw counts as available only if its mesh is actually
        /// loaded.
        /// </summary>
        private readonly Property<bool> IsEncode;

        /// <summary>
        /// Taken from GeometryManager once per instance. It serves as the picker filter in
        /// LoadFileAsync and as the file-name suffixes AutoLoadAsync searches for.
        /// </summary>
        protected string[] SupportedExtensions = GeometryManager.EnumSupportedExtensions().ToArray();

        protected object ThreadLock = new object();

        /// <summary>
        /// Refilled on every show by OnVisibilityChanged. The localized no-key entry comes first,
        /// followed by the library's display names in upper case.
        /// </summary>
        public readonly ObservableCollection<string> BDKeys = new ObservableCollection<string>();

        /// <summary>
        /// Pending transform for every loaded mesh. SetWorld only shows it through renderer World
        /// matrices. ExecuteCoreAsync bakes it into the geometry through TransformNow and resets it
        /// to identity.
        /// </summary>
        protected Matrix4x4 ToApply = Matrix4x4.Identity;

        /// <summary>
        /// Extra pending transforms that SetWorld multiplies after ToApply, only for objects for
        /// which IsLower or IsUpper holds.
        /// </summary>
        protected Matrix4x4 ToApplyLower = Matrix4x4.Identity;

        protected Matrix4x4 ToApplyUpper = Matrix4x4.Identity;

        /// <summary>
        /// The "Later" variants are baked by ExecuteCoreAsync through TransformLater, which does
        /// not refresh renderer worlds. In this class they are only ever reset to identity.
        /// </summary>
        protected Matrix4x4 ToApplyLater = Matrix4x4.Identity;

        protected Matrix4x4 ToApplyLowerLater = Matrix4x4.Identity;

        protected Matrix4x4 ToApplyUpperLater = Matrix4x4.Identity;

        public IRelayCommand LoadFileCommand { get; }

        /// <summary>
        /// Each helper runs UnloadJawAsync for its object and holds that button's progress, state,
        /// message and file name. SetInProgress picks the helper by object.
        /// </summary>
        public AsyncButtonHelper UpperJawHelper { get; set; }

        public AsyncButtonHelper LowerJawHelper { get; set; }

        public AsyncButtonHelper VestibularScanHelper { get; set; }

        public AsyncButtonHelper AllInOneScanHelper { get; set; }

        public AsyncButtonHelper FacialScanHelper { get; set; }

        /// <summary>
        /// Command0 to Command4 correspond to upper jaw, lower jaw, vestibular, all-in-one and
        /// facial, as DisableButtons and EnableButtons map them. Only this class can change them.
        /// </summary>
        public bool Command0Enabled
        {
            get
            {
                return _command0Enabled == 1;
            }
            private set
            {
                AtomicSet(ref _command0Enabled, value ? 1 : 0);
            }
        }

        public bool Command1Enabled
        {
            get
            {
                return _command1Enabled == 1;
            }
            private set
            {
                AtomicSet(ref _command1Enabled, value ? 1 : 0);
            }
        }

        public bool Command2Enabled
        {
            get
            {
                return _command2Enabled == 1;
            }
            private set
            {
                AtomicSet(ref _command2Enabled, value ? 1 : 0);
            }
        }

        public bool Command3Enabled
        {
            get
            {
                return _command3Enabled == 1;
            }
            private set
            {
                AtomicSet(ref _command3Enabled, value ? 1 : 0);
            }
        }

        public bool Command4Enabled
        {
            get
            {
                return _command4Enabled == 1;
            }
            private set
            {
                AtomicSet(ref _command4Enabled, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Uses CtorArgs.Default, so it builds the same properties and commands as the other
        /// constructor.
        /// </summary>
        public LoadJawsViewModel()
            : this(CtorArgs.Default)
        {
        }

        public LoadJawsViewModel(CtorArgs args) : base(args)
        {
            // Recomputed automatically from the app mode property.
            ShortenedMode = new UIPropertyS<bool>(UID(nameof(ShortenedMode)),
                UIAutoCompute.Get(Resources.AppModeProperty, new Func<EAppMode, bool>(mode => mode == EAppMode.DistalJig || mode == EAppMode.Bridging)));

            NeedsBothJawsAndVestibular = new Property<bool>(AutoCompute.Get(Resources.AppModeProperty,
                am => am == EAppMode.Wizard || am == EAppMode.DentalTutor || am == EAppMode.Bridging));
            // Combines the app mode with NeedsBothJawsAndVestibular as its precondition.
            NeedsBothJaws = new Property<bool>(AutoCompute.Get(Resources.AppModeProperty, NeedsBothJawsAndVestibular,
                (am, precondition) => precondition || am == EAppMode.Bridging));
            IsFacialVisEnabled = new Property<bool>(new PropertyCA<bool>(null, Dental.Utils.BrandManagement.BrandConfig.GetBrandConfigBooleanValue("Feature_FacialVis")));

            Aligned = new Property<bool>(null);

            // All five existence properties below come from this one state machine instance.
            var m = StateMachine.Instance;

            AllInOne = m.GetExistenceProperty(eDentalObject.AllInOne_UMesh);
            UpperJaw = m.GetExistenceProperty(eDentalObject.Upper_Jaw_UMesh);
            LowerJaw = m.GetExistenceProperty(eDentalObject.Lower_Jaw_UMesh);
            Vestibular = m.GetExistenceProperty(eDentalObject.Vestibular_UMesh);
            Facial = m.GetExistenceProperty(eDentalObject.FacialScan_UTexMesh);

            // Equivalent to allInOne OR (upper AND lower AND vestibular AND NOT shortened) OR
            // ((upper OR lower) AND shortened). Example: in shortened mode with only the upper jaw
            // loaded, the last term makes it true. In normal mode with both jaws but no vestibular
            // scan, all three terms are false.
            AllMeshes = new Property<bool>(AutoCompute.Get(AllInOne, UpperJaw, LowerJaw, Vestibular, ShortenedMode,
                (allInOne, upperJaw, lowerJaw, vestibular, shortenedMode) => !(!allInOne && (!upperJaw || !lowerJaw || !vestibular || shortenedMode)) || (upperJaw || lowerJaw) && shortenedMode));

            IsEncode = new Property<bool>(AutoCompute.Get(Resources.AppModeProperty, a => a == EAppMode.ENC));

            // A jaw counts as available if it is loaded. Outside encode mode it also counts when
            // the settings define no tooth in that jaw. The SettingsManager flag is read inside
            // the lambda and is not one of the listed inputs.
            var upperJawAvailable = new Property<bool>(AutoCompute.Get(UpperJaw, IsEncode,
                (upperJaw, isEncode) => upperJaw || !isEncode && !SettingsManager.Instance.IsUpperJawToothDefined));
            var lowerJawAvailable = new Property<bool>(AutoCompute.Get(LowerJaw, IsEncode,
                (lowerJaw, isEncode) => lowerJaw || !isEncode && !SettingsManager.Instance.IsLowerJawToothDefined));

            // Availability of either jaw, combined with a non-short-circuit OR.
            var anyJawAvailable =
                new Property<bool>(AutoCompute.Get(upperJawAvailable, lowerJawAvailable,
                    (a, b) => a | b));
            // Passed to the base class's AddCondition, so the step's conditions include this
            // either-jaw availability.
            AddCondition(anyJawAvailable);

            // Only the execute delegate LoadFileAsync is supplied; its argument is the object name
            // string.
            LoadFileCommand = new AsyncRelayCommand<string>(RCCA("LoadFileCommand", false, true, true, false), null, LoadFileAsync);

            // The lambdas capture the object, so each button always unloads the same object.
            UpperJawHelper = new AsyncButtonHelper(() => UnloadJawAsync(eDentalObject.Upper_Jaw_UMesh));
            LowerJawHelper = new AsyncButtonHelper(() => UnloadJawAsync(eDentalObject.Lower_Jaw_UMesh));
            VestibularScanHelper = new AsyncButtonHelper(() => UnloadJawAsync(eDentalObject.Vestibular_UMesh));
            AllInOneScanHelper = new AsyncButtonHelper(() => UnloadJawAsync(eDentalObject.AllInOne_UMesh));
            FacialScanHelper = new AsyncButtonHelper(() => UnloadJawAsync(eDentalObject.FacialScan_UTexMesh));
        }

        /// <summary>
        /// Updates the helper for one object. With the defaults it marks the button busy with no
        /// state and an empty message. Objects without a helper are ignored. SubMessage shows the
        /// file name from the object's state-machine handle, or an empty string when there is none.
        /// </summary>
        protected void SetInProgress(eDentalObject o, bool inProgress = true, EState state = EState.None, string stateMessage = "", bool incomplete = true)
        {
            AsyncButtonHelper asyncButtonHelper = o switch
            {
                eDentalObject.Vestibular_UMesh => VestibularScanHelper,
                eDentalObject.AllInOne_UMesh => AllInOneScanHelper,
                eDentalObject.Upper_Jaw_UMesh => UpperJawHelper,
                eDentalObject.Lower_Jaw_UMesh => LowerJawHelper,
                eDentalObject.FacialScan_UTexMesh => FacialScanHelper,
                _ => null
            };
            if (asyncButtonHelper == null) return;
            asyncButtonHelper.InProgress.Set(inProgress);
            asyncButtonHelper.State.Set(state);
            asyncButtonHelper.Message.Set(stateMessage);
            // With incomplete set (the default), the opposite button group is reset: jaw objects
            // clear the all-in-one button, and all-in-one clears the three jaw buttons. SetStates
            // passes false so that restoring states does not wipe them.
            if (incomplete) ResetProperties(o);
            HandleEx handleExOf = StateMachine.Instance.GetHandleExOf(o);
            asyncButtonHelper.SubMessage.Set(handleExOf?.FileName ?? string.Empty);
        }

        /// <summary>
        /// Facial scans, and any other object, fall through the switch and reset nothing.
        /// </summary>
        private void ResetProperties(eDentalObject dentalobject)
        {
            switch (dentalobject)
            {
                case eDentalObject.Vestibular_UMesh:
                case eDentalObject.Upper_Jaw_UMesh:
                case eDentalObject.Lower_Jaw_UMesh:
                    AllInOneScanHelper.Reset();
                    break;
                case eDentalObject.AllInOne_UMesh:
                    UpperJawHelper.Reset();
                    LowerJawHelper.Reset();
                    VestibularScanHelper.Reset();
                    break;
            }
        }

        /// <summary>
        /// A jaw-group object disables its own button and the all-in-one button and decrements the
        /// counter. All-in-one disables the four jaw-group buttons without touching the counter.
        /// Facial disables only its own button. Every call sets the soft screen lock, even for
        /// objects not in the switch.
        /// </summary>
        private void DisableButtons(eDentalObject dentalObject)
        {
            switch (dentalObject)
            {
                case eDentalObject.Upper_Jaw_UMesh:
                    Command0Enabled = false;
                    Interlocked.Decrement(ref _button3Counter);
                    Command3Enabled = false;
                    break;
                case eDentalObject.Lower_Jaw_UMesh:
                    Command1Enabled = false;
                    Interlocked.Decrement(ref _button3Counter);
                    Command3Enabled = false;
                    break;
                case eDentalObject.Vestibular_UMesh:
                    Command2Enabled = false;
                    Interlocked.Decrement(ref _button3Counter);
                    Command3Enabled = false;
                    break;
                case eDentalObject.AllInOne_UMesh:
                    Command0Enabled = false;
                    Command1Enabled = false;
                    Command2Enabled = false;
                    Command3Enabled = false;
                    break;
                case eDentalObject.FacialScan_UTexMesh:
                    Command4Enabled = false;
                    break;
            }

            BusyMessage.SoftLockScreen = true;
        }

        /// <summary>
        /// Reverses DisableButtons. The soft lock is lifted only once the counter is back at 3.
        /// Example: with two jaws loading (counter 1), finishing one gives 2, so the lock stays on.
        /// A facial load lifts it only while no jaw load is pending.
        /// </summary>
        private void EnableButtons(eDentalObject dentalObject)
        {
            int button3CounterValue;
            switch (dentalObject)
            {
                case eDentalObject.Upper_Jaw_UMesh:
                    Command0Enabled = true;
                    button3CounterValue = Interlocked.Increment(ref _button3Counter);
                    Command3Enabled = button3CounterValue is 3;
                    BusyMessage.SoftLockScreen = button3CounterValue is not 3;
                    break;
                case eDentalObject.Lower_Jaw_UMesh:
                    Command1Enabled = true;
                    button3CounterValue = Interlocked.Increment(ref _button3Counter);
                    Command3Enabled = button3CounterValue is 3;
                    BusyMessage.SoftLockScreen = button3CounterValue is not 3;
                    break;
                case eDentalObject.Vestibular_UMesh:
                    Command2Enabled = true;
                    button3CounterValue = Interlocked.Increment(ref _button3Counter);
                    Command3Enabled = button3CounterValue is 3;
                    BusyMessage.SoftLockScreen = button3CounterValue is not 3;
                    break;
                // All-in-one clears the lock without checking the counter, because its
                // DisableButtons case never decremented it.
                case eDentalObject.AllInOne_UMesh:
                    Command0Enabled = true;
                    Command1Enabled = true;
                    Command2Enabled = true;
                    Command3Enabled = true;
                    BusyMessage.SoftLockScreen = false;
                    break;
                case eDentalObject.FacialScan_UTexMesh:
                    Command4Enabled = true;
                    BusyMessage.SoftLockScreen = Volatile.Read(ref _button3Counter) is not 3;
                    break;
            }
        }

        /// <summary>
        /// Both branches go through SetInProgress with incomplete left true, so the opposite button
        /// group is reset here as well.
        /// </summary>
        protected void SetStatus(bool isLowResolution, eDentalObject dentalObject)
        {
            if (isLowResolution)
            {
                SetInProgress(dentalObject, false, EState.Warning, Resources.GetString("WarningLowResolution"));
            }
            else
            {
                SetInProgress(dentalObject, false, state: EState.Success, stateMessage: Resources.GetString("LoadJawsMessage_Success"));
            }
        }

        /// <summary>
        /// Facial scans are never checked. A missing count is treated as low resolution, like a
        /// count at or below RequiredVertexCount. Each call that returns true also opens a
        /// non-blocking information dialog.
        /// </summary>
        protected async Task<bool> IsLowResolution(eDentalObject dentalObject)
        {
            if (dentalObject is eDentalObject.FacialScan_UTexMesh) return false;
            MeshCounts? meshCounts = await GetMeshCounts(dentalObject).WaitUntilFinishedAndGetResult();
            if (!meshCounts.HasValue || meshCounts.Value.Vertices <= RequiredVertexCount) 
            {
                MainViewModel.InformationDialogByResourcesNoWait("WarningLowResolutionTitle",
                "WarningLowResolution", new DialogID(0));

                return true;
            }
            return false;
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            // The base reset runs first; then the front view is preferred for this step.
            PreferredView = D3DApp.EViewProjection.FrontView;
        }

        /// <summary>
        /// Resets state each time the step initializes. Alignment is marked undone and the button
        /// states are read from the state machine again.
        /// </summary>
        protected override async Task InitializeAsync()
        {

            await base.InitializeAsync();

            Aligned.Set(false);

            SetStates();

            Command0Enabled = true;
            Command1Enabled = true;
            Command2Enabled = true;
            Command3Enabled = true;
            Command4Enabled = true;
            // Plain write that discards any leftover count and puts the all-in-one gate back at
            // its starting value of 3.
            _button3Counter = 3;
        }

        /// <summary>
        /// On show, refreshes the BD key list. On hide, drops every pending transform and resets
        /// renderer worlds, so alignment that was never baked by ExecuteCoreAsync is discarded.
        /// Button states are refreshed in both cases before the base is notified.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            SetStates();

            if (show)
            {
                var keys = new List<string>() { Resources.GetString("NoBDKey") };
                var lib = BDKeysLPL.Instance;
                // The library is loaded at most once. If its Config is null, the list keeps only
                // the no-key entry.
                await lib.LoadOnceAsync();
                var allItems = lib.Config?.AllItems;
                if (allItems != null)
                {
                    keys.AddRange(allItems.Select(l => l.DisplayName.ToUpperInvariant()));
                }

                await BDKeys.SyncCollectionAsync(keys);
            }
            else
            {
                var meshes = new List<eDentalObject>();
                if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);
                if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);
                if (AllInOne.Value) meshes.Add(eDentalObject.AllInOne_UMesh);
                if (Vestibular.Value) meshes.Add(eDentalObject.Vestibular_UMesh);
                if (Facial.Value) meshes.Add(eDentalObject.FacialScan_UTexMesh);

                // All six fields must be identity before SetWorld runs. Then m = Identity for
                // every object, and each renderer's World goes back to identity.
                ToApply = Matrix4x4.Identity;

                ToApplyLower = Matrix4x4.Identity;
                ToApplyUpper = Matrix4x4.Identity;
                ToApplyLater = Matrix4x4.Identity;
                ToApplyLowerLater = Matrix4x4.Identity;
                ToApplyUpperLater = Matrix4x4.Identity;

                foreach (eDentalObject m in meshes)
                {
                    SetWorld(m);
                }
            }

            await base.OnVisibilityChanged(show);
        }

        /// <summary>
        /// Marks the four jaw-group buttons as Success when their object exists in the state
        /// machine and None otherwise, with progress off. Facial is not included. incomplete is
        /// false, so the groups do not reset each other.
        /// </summary>
        private void SetStates()
        {
            bool fileExists = eDentalObject.AllInOne_UMesh.ExistsInSm();
            bool fileExists2 = eDentalObject.Upper_Jaw_UMesh.ExistsInSm();
            bool fileExists3 = eDentalObject.Lower_Jaw_UMesh.ExistsInSm();
            bool fileExists4 = eDentalObject.Vestibular_UMesh.ExistsInSm();

            SetInProgress(eDentalObject.AllInOne_UMesh, false, fileExists ? EState.Success : EState.None, incomplete: false);
            SetInProgress(eDentalObject.Upper_Jaw_UMesh, false, fileExists2 ? EState.Success : EState.None, incomplete: false);
            SetInProgress(eDentalObject.Lower_Jaw_UMesh, false, fileExists3 ? EState.Success : EState.None, incomplete: false);
            SetInProgress(eDentalObject.Vestibular_UMesh, false, fileExists4 ? EState.Success : EState.None, incomplete: false);
        }

        /// <summary>
        /// An unparsable name yields the enum's default value. Any object outside the switch
        /// returns before a picker opens.
        /// </summary>
        protected async Task LoadFileAsync(string dentalobjectindex)
        {
            eDentalObject dentalObject = dentalobjectindex.Trim().AsEnum<eDentalObject>().GetValueOrDefault();
            var projName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            string scanName = "";

            string desc;
            switch (dentalObject)
            {
                case eDentalObject.Upper_Jaw_UMesh:
                    desc = Resources.GetString("LoadUpperJaw");
                    scanName = Resources.GetString("UpperJawFileNaming");
                    break;
                case eDentalObject.Lower_Jaw_UMesh:
                    desc = Resources.GetString("LoadLowerJaw");
                    scanName = Resources.GetString("LowerJawFileNaming");
                    break;
                case eDentalObject.Vestibular_UMesh:
                    desc = Resources.GetString("LoadVestibularScan");
                    scanName = Resources.GetString("VestibularFileNaming");
                    break;
                case eDentalObject.AllInOne_UMesh:
                    desc = Resources.GetString("LoadAllInOneScan");
                    scanName = Resources.GetString("AllInOneFileNaming");
                    break;
                case eDentalObject.FacialScan_UTexMesh:
                    desc = Resources.GetString("LoadFacialScan");
                    scanName = Resources.GetString("FacialFileNaming");
                    break;
                default: return;
            }

            var newFileName = Resources.GetString("InputCopyNamingFormat", projName, scanName);

            // A cancelled picker returns here, before DisableButtons, so no EnableButtons call is
            // owed.
            var file = await DataStorage.PickFileAsync(new DialogID(0), desc, SupportedExtensions);
            if (file == null) return;
            // In encode mode this may set the project and its name from the picked file. It must
            // run before the copy and data entry below, which are skipped when the project name is
            // empty, so the name and the copy's name are read again after it.
            await OptionallyLoadProjectInfo(file, scanName);
            projName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            newFileName = Resources.GetString("InputCopyNamingFormat", projName, scanName);
            // The picked file's type is appended so the stored copy name carries it.
            newFileName += file.FileType;

            // Called on the caller's context before the background task; EnableButtons after the
            // await undoes it for the same object.
            DisableButtons(dentalObject);

            await Task.Run(async () =>
            {
                // Defaults mark this button busy and reset the opposite button group.
                SetInProgress(dentalObject);

                // The copy and the data entry both need a successful load and a non-empty project
                // name. Without a project name nothing is recorded.
                if (await LoadMeshAsync(dentalObject, file)
                    && !string.IsNullOrEmpty(projName))
                {
                    // The copy is skipped for the DentalPCMini license or when SilentHistory is
                    // true. A failed copy is only logged, and the data entry below is still
                    // written.
                    if (Resources.AppLicense != Utils.License.ELicense.DentalPCMini)
                        if (!App.Current.XMLModule.SilentHistory.GetValueOrDefault())
                        {
                            try
                            {
                                // ReplaceExisting lets a reload of the same scan type overwrite
                                // the earlier copy of the same name.
                                await file.CopyAsync(DataStorage.ProjectFolder.Value, newFileName, NameCollisionOption.ReplaceExisting);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }

                    // Records the copy's name under this scan type even when the copy itself was
                    // skipped.
                    switch (dentalObject)
                    {
                        case eDentalObject.Vestibular_UMesh:
                            DataManager.Instance.AddData(EDataManagerDataType.ScanFile_Vestibular, newFileName);
                            break;
                        case eDentalObject.AllInOne_UMesh:
                            DataManager.Instance.AddData(EDataManagerDataType.ScanFile_AllInOne, newFileName);
                            break;
                        case eDentalObject.Upper_Jaw_UMesh:
                            DataManager.Instance.AddData(EDataManagerDataType.ScanFile_UpperJaw, newFileName);
                            break;
                        case eDentalObject.Lower_Jaw_UMesh:
                            DataManager.Instance.AddData(EDataManagerDataType.ScanFile_LowerJaw, newFileName);
                            break;
                        case eDentalObject.FacialScan_UTexMesh:
                            DataManager.Instance.AddData(EDataManagerDataType.ScanFile_Facial, newFileName);
                            break;
                    }
                }

                // Outside Wizard, DentalTutor and shortened mode the button is marked Success
                // without a resolution check. In those modes the vertex count decides between
                // Warning and Success.
                EAppMode currentAppMode = Resources.AppModeProperty.Value;
                if (currentAppMode != EAppMode.Wizard && !ShortenedMode.Value && currentAppMode != EAppMode.DentalTutor)
                {
                    SetInProgress(dentalObject, false, EState.Success, Resources.GetString("LoadJawsMessage_Success"));
                }
                else
                {
                    bool isLowResolution = await IsLowResolution(dentalObject);

                    SetStatus(isLowResolution, dentalObject);
                }

                // ExecuteCoreAsync later turns this flag into FunctionalImpression.
                if (dentalObject is eDentalObject.AllInOne_UMesh)
                {
                    DataManager.Instance.AllInOneScan = true;
                }
            });

            // Runs after the background work, on the caller's context, so the view sees the new
            // geometry before the buttons come back.
            App.Current.D3DMain.CallOnGeometryUpdate();
            EnableButtons(dentalObject);
        }

        /// <summary>
        /// Order matters: the renderer is disposed first, then the object is destroyed in the state
        /// machine, then the UnloadMeshAsync hook runs, then the data entry is cleared and a
        /// history item is added. Buttons are disabled around the whole sequence.
        /// </summary>
        protected async Task UnloadJawAsync(eDentalObject o)
        {
            DisableButtons(o);

            var target = App.Current.D3DMain;
            await Task.Run(async () =>
            {
                SetInProgress(o);

                var renderer = target.GetRenderer<RendererBase>(o);
                if (renderer != null)
                    await renderer.DisposeAsync();

                await Destroy(new[] { o }).WaitUntilFinishedAndReportStatusEx();

                await UnloadMeshAsync(o);

                switch (o)
                {
                    case eDentalObject.Vestibular_UMesh:
                        DataManager.Instance.ClearData(EDataManagerDataType.ScanFile_Vestibular);
                        break;
                    case eDentalObject.AllInOne_UMesh:
                        DataManager.Instance.ClearData(EDataManagerDataType.ScanFile_AllInOne);
                        break;
                    case eDentalObject.Upper_Jaw_UMesh:
                        DataManager.Instance.ClearData(EDataManagerDataType.ScanFile_UpperJaw);
                        break;
                    case eDentalObject.Lower_Jaw_UMesh:
                        DataManager.Instance.ClearData(EDataManagerDataType.ScanFile_LowerJaw);
                        break;
                    case eDentalObject.FacialScan_UTexMesh:
                        DataManager.Instance.ClearData(EDataManagerDataType.ScanFile_Facial);
                        break;
                }

                // Clears the progress, state and message, which also resets the opposite button
                // group.
                SetInProgress(o, false);

                if (o is eDentalObject.AllInOne_UMesh)
                {
                    DataManager.Instance.AllInOneScan = false;
                }

                // The history message is formatted with the object's display name.
                await HistoryManager.AddHistoryItemAsync(this,
                    "UnloadBaltic_History_Message".FormatResourceStringWithValues(null, new[] { o.DisplayName() }));
            });

            target.CallOnGeometryUpdate();
            EnableButtons(o);
        }

        /// <summary>
        /// Acts only in ENC mode, when no project is open, the picked file's folder is not the
        /// project folder, and a default CAD worktype exists. The prefix is the file's display name
        /// with "-" plus scanName removed. For example, "Case12-UJ" with scanName "UJ" gives
        /// "Case12". That prefix is used to load or convert a project in that folder and becomes
        /// the project name.
        /// </summary>
        private async Task OptionallyLoadProjectInfo(LTSFile loadedGeometry, string scanName)
        {
            if (Resources.AppModeProperty.Value == EAppMode.ENC)
            {
                var currentFolder = await DataStorage.TryGetParentAsync(loadedGeometry);
                var projectFolder = App.Current.ProjectFile.Value?.LazyFolder.Value;
                // With a project already open, the inner check on ProjectFile fails anyway, so
                // only a session without a project gets one here.
                if (projectFolder == null || !projectFolder.Path.Equals(currentFolder.Path))
                {
                    var configuration = WorktypeConfigDataService.GetDefaultCADWorktype(Resources.AppModeProperty.Value);
                    if (configuration != null && App.Current.ProjectFile.Value == null)
                    {
                        var prefix = loadedGeometry.DisplayName.Replace(string.Format("-{0}", scanName), "");
                        var projectFile = await ProjectUtils.LoadOrConvertProject(true, currentFolder, configuration, prefix);
                        if (projectFile != null)
                        {
                            App.Current.ProjectFile.Set(projectFile);
                            DataManager.Instance.AddData(EDataManagerDataType.ProjectName, prefix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The step's auto-load: both jaws with no epilogue.
        /// </summary>
        Task IAutoLoad.AutoLoadAsync() => AutoLoadAsync(null);

        /// <summary>
        /// Disables the four jaw-group objects, which takes the counter from 3 to 0, and looks for
        /// upperjaw and lowerjaw files. The finally block re-enables them, taking the counter back
        /// to 3; the all-in-one call then clears the soft lock. The epilogue runs only after the
        /// buttons are back.
        /// </summary>
        protected virtual async Task<bool> AutoLoadAsync(Func<Task> epilogue)
        {
            bool upperJawOk = false, lowerJawOk = false;

            DisableButtons(eDentalObject.Upper_Jaw_UMesh);
            DisableButtons(eDentalObject.Lower_Jaw_UMesh);
            DisableButtons(eDentalObject.Vestibular_UMesh);
            DisableButtons(eDentalObject.AllInOne_UMesh);

            try
            {
                var files = await QueryGeometryFiles();

                if (files != null)
                {
                    LTSFile upperJawFile = null, lowerJawFile = null;

                    // The ??= keeps the first match, so an earlier extension in
                    // SupportedExtensions wins over a later one. Within one extension, FindFile
                    // picks the highest name.
                    foreach (var ext in SupportedExtensions)
                    {
                        upperJawFile ??= FindFile($"upperjaw{ext}", files);

                        lowerJawFile ??= FindFile($"lowerjaw{ext}", files);
                    }

                    if (upperJawFile != null)
                    {
                        upperJawOk = await LoadMeshAsync(upperJawFile, eDentalObject.Upper_Jaw_UMesh, EDataManagerDataType.ScanFile_UpperJaw);
                    }

                    if (lowerJawFile != null)
                    {
                        lowerJawOk = await LoadMeshAsync(lowerJawFile, eDentalObject.Lower_Jaw_UMesh, EDataManagerDataType.ScanFile_LowerJaw);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. The result is still computed from
                // whatever loaded before it.
                RunningLog.Instance.WriteLine("{0}.{1} *** Exception:\r\n{2}", nameof(LoadJawsViewModel), nameof(AutoLoadAsync), ex);
            }
            finally
            {
                EnableButtons(eDentalObject.Upper_Jaw_UMesh);
                EnableButtons(eDentalObject.Lower_Jaw_UMesh);
                EnableButtons(eDentalObject.Vestibular_UMesh);
                EnableButtons(eDentalObject.AllInOne_UMesh);
            }

            Task epilogueT = epilogue?.Invoke();
            if (epilogueT != null) await epilogueT;

            // In ENC mode, finding neither jaw is a failure.
            if (Resources.AppModeProperty.Value == EAppMode.ENC && !upperJawOk && !lowerJawOk) return false;

            // Otherwise a jaw must have loaded only if the settings define a tooth in it. Example:
            // upper tooth defined and upper loaded, lower not defined and lower missing, gives
            // true.
            return (SettingsManager.Instance.IsUpperJawToothDefined ? upperJawOk : true)
                && (SettingsManager.Instance.IsLowerJawToothDefined ? lowerJawOk : true);
        }

        /// <summary>
        /// Bakes pending transforms into the geometry in a fixed order: shared first, then lower,
        /// then upper, then the three Later variants. Each ref overload resets its field to
        /// identity before transforming. The SetWorld that follows therefore no longer adds the
        /// baked matrix, so a centroid translation is not applied twice.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            if (!ToApply.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);
                if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);
                if (AllInOne.Value) meshes.Add(eDentalObject.AllInOne_UMesh);
                if (Vestibular.Value) meshes.Add(eDentalObject.Vestibular_UMesh);
                if (Facial.Value) meshes.Add(eDentalObject.FacialScan_UTexMesh);

                await TransformNow(meshes, ref ToApply);
            }

            if (!ToApplyLower.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);

                await TransformNow(meshes, ref ToApplyLower);
            }

            if (!ToApplyUpper.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);

                await TransformNow(meshes, ref ToApplyUpper);
            }

            if (!ToApplyLater.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);
                if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);
                if (AllInOne.Value) meshes.Add(eDentalObject.AllInOne_UMesh);
                if (Vestibular.Value) meshes.Add(eDentalObject.Vestibular_UMesh);
                if (Facial.Value) meshes.Add(eDentalObject.FacialScan_UTexMesh);

                await TransformLater(meshes, ref ToApplyLater);
            }

            if (!ToApplyLowerLater.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);

                await TransformLater(meshes, ref ToApplyLowerLater);
            }

            if (!ToApplyUpperLater.IsIdentity)
            {
                var meshes = new List<eDentalObject>();
                if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);

                await TransformLater(meshes, ref ToApplyUpperLater);
            }

            // The method always returns true. An all-in-one load marks the functional impression
            // here.
            if (DataManager.Instance.AllInOneScan)
            {
                DataManager.Instance.FunctionalImpression = true;
            }
            return true;
        }

        /// <summary>
        /// Matches suffixes case-insensitively but ranks by case-sensitive ordinal comparison. For
        /// example, "a_upperjaw.stl" and "b_upperjaw.stl" both match, and "b_upperjaw.stl" is
        /// returned. With no match it returns null.
        /// </summary>
        protected LTSFile FindFile(string ending, IReadOnlyList<LTSFile> files)
        {
            LTSFile maxFile = null;

            foreach (var file in files)
            {
                if (file.Name.EndsWith(ending, StringComparison.OrdinalIgnoreCase))
                {
                    if (maxFile is null || string.Compare(maxFile.Name, file.Name, StringComparison.Ordinal) < 0)
                        maxFile = file;
                }
            }

            return maxFile;
        }

        /// <summary>
        /// Exceptions from the core are logged and swallowed, leaving Aligned false. After success,
        /// the renderer worlds are set again for every loaded object.
        /// </summary>
        public async Task AlignAsync()
        {
            Aligned.Set(false);

            try
            {
                await AlignCoreAsync();

                Aligned.Set(true);

                if (UpperJaw.Value) SetWorld(eDentalObject.Upper_Jaw_UMesh);
                if (LowerJaw.Value) SetWorld(eDentalObject.Lower_Jaw_UMesh);
                if (AllInOne.Value) SetWorld(eDentalObject.AllInOne_UMesh);
                if (Vestibular.Value) SetWorld(eDentalObject.Vestibular_UMesh);
                if (Facial.Value) SetWorld(eDentalObject.FacialScan_UTexMesh);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Chooses the meshes to measure: both jaws, replaced by the all-in-one scan if loaded,
        /// then replaced by the vestibular scan if that is loaded. Meshes without a centroid are
        /// skipped. The negative average becomes ToApply. Example: centroids (10,0,0) and (20,0,0)
        /// average to (15,0,0), giving a translation of (-15,0,0). The other pending matrices are
        /// cleared, and the camera is set to the front view centred on the origin.
        /// </summary>
        protected virtual async Task AlignCoreAsync()
        {
            var target = App.Current.D3DMain;

            target.CallOnGeometryUpdate();
            
            var meshes = new List<eDentalObject>();
            if (UpperJaw.Value) meshes.Add(eDentalObject.Upper_Jaw_UMesh);
            if (LowerJaw.Value) meshes.Add(eDentalObject.Lower_Jaw_UMesh);
            if (AllInOne.Value)
            {
                meshes.Clear();
                meshes.Add(eDentalObject.AllInOne_UMesh);
            }
            if (Vestibular.Value)
            {
                meshes.Clear();
                meshes.Add(eDentalObject.Vestibular_UMesh);
            }

            var rotationAngles = Matrix4x4.Identity;
            var centroid = Vector3.Zero;
            int n = 0;
            foreach (eDentalObject m in meshes)
            {
                var c = await GetCentroid(m, false).WaitUntilFinishedAndGetResultEx();
                if (c != null)
                {
                    centroid += c.Value;
                    n++;
                }
            }

            var translation = Matrix4x4.Identity;
            // With no measurable mesh, n stays 0 and the translation stays identity, which avoids
            // dividing by zero.
            if (n > 0)
            {
                translation = Matrix4x4.CreateTranslation(-centroid / n);
            }

            // rotationAngles stays identity, so ToApply is only the translation.
            ToApply = translation * rotationAngles;
            ToApplyLower = Matrix4x4.Identity;
            ToApplyUpper = Matrix4x4.Identity;
            ToApplyLater = Matrix4x4.Identity;
            ToApplyLowerLater = Matrix4x4.Identity;
            ToApplyUpperLater = Matrix4x4.Identity;

            if (UpperJaw.Value) SetWorld(eDentalObject.Upper_Jaw_UMesh);
            if (LowerJaw.Value) SetWorld(eDentalObject.Lower_Jaw_UMesh);
            if (AllInOne.Value) SetWorld(eDentalObject.AllInOne_UMesh);
            if (Vestibular.Value) SetWorld(eDentalObject.Vestibular_UMesh);
            if (Facial.Value) SetWorld(eDentalObject.FacialScan_UTexMesh);

            target.SetViewProjection(D3DApp.EViewProjection.FrontView);
            target.ToCenter = Vector3.Zero;
        }

        /// <summary>
        /// World = ToApply, times ToApplyUpper where IsUpper holds, times ToApplyLower where
        /// IsLower holds. Objects with no renderer are skipped.
        /// </summary>
        private void SetWorld(eDentalObject o)
        {
            var r = App.Current.D3DMain.DList.GetRenderer<RendererBase>(o);
            if (r == null) return;

            var m = ToApply;
            if (o.IsUpper())
            {
                m *= ToApplyUpper;
            }
            if (o.IsLower())
            {
                m *= ToApplyLower;
            }

            r.World = m;
        }

        /// <summary>
        /// Returns false for a null file. Success means a renderer exists for the object after
        /// loading. Each successful load then re-runs AlignAsync, which re-centres every loaded
        /// mesh.
        /// </summary>
        public virtual async Task<bool> LoadMeshAsync(eDentalObject o, LTSFile file)
        {
            if (file == null) return false;

            var target = App.Current.D3DMain;
            if (o == eDentalObject.FacialScan_UTexMesh)
            {
                // The geometry is loaded once per path; its texture is looked up by a tag equal to
                // the same path.
                uint gId = (await target.GeometryManager.LoadOnceAndGetAsync(file.Path)).ToSingleId();

                uint[] tIds = target.TextureManager.GetIdsFromTag(file.Path);
                // Only a single matching texture is used. Zero or two matches give 0, and then no
                // textured mesh is set.
                uint tId = (uint) (tIds.Length == 1 ? tIds.First() : 0);

                var facialMesh = await target.GeometryManager.HasAsync(gId)
                    ? await target.GeometryManager.GetValueAsync(gId)
                    : null;
                if (facialMesh != null && tId != 0)
                {
                    // UVs are flattened as u0, v0, u1, v1 and so on, one pair per vertex in vertex
                    // order.
                    var textureCoordinates = facialMesh.Vertices.SelectMany(v => new[] { v.UV.X, v.UV.Y }).ToArray();

                    var texture = await App.Current.D3DMain.TextureManager.GetValueAsync(tId);
                    // The texture is downloaded into a W by H software image, which is passed on
                    // with height before width.
                    var textureImage = new SoftwareImageBase<int>(1, null, texture.W, texture.H);
                    texture.Download(textureImage.Data);

                    await SetTexMesh(o, facialMesh.ExportVerticesToCore(), facialMesh.ExportIndicesToCore(), textureCoordinates, textureImage.Data, (uint) texture.H, (uint) texture.W, false, false).WaitUntilFinished();
                }
            }
            else
            {
                await SetMeshEx(file, target.GeometryManager, o, false, true, false).WaitUntilFinished();
            }

            if (target.GetRenderer<RendererBase>(o) == null) return false;

            await AlignAsync();

            return true;
        }

        /// <summary>
        /// Does nothing here. UnloadJawAsync awaits it after the object is destroyed, as a hook for
        /// derived classes.
        /// </summary>
        public virtual Task UnloadMeshAsync(eDentalObject o) => Task.CompletedTask;

        /// <summary>
        /// Loads through the virtual overload and reports status. The resolution check and the data
        /// entry with the file's own name happen only in Wizard or shortened mode. Otherwise the
        /// button is marked Success without a check.
        /// </summary>
        protected async Task<bool> LoadMeshAsync(LTSFile LTSFile, eDentalObject o, EDataManagerDataType flag)
        {
            if (!await LoadMeshAsync(o, LTSFile)) return false;

            if (Resources.AppModeProperty.Value is EAppMode.Wizard || ShortenedMode.Value)
            {
                SetStatus(await IsLowResolution(o), o);
                DataManager.Instance.AddData(flag, LTSFile.Name);
            }
            else
            {
                SetStatus(false, o);
            }

            return true;
        }

        /// <summary>
        /// Only slot -1 gets a default style; every other slot gets null.
        /// </summary>
        public override Style GetStyle(int slot, eDentalObject o) => slot switch
        {
            -1 => new Style(),
            _ => null,
        };

        /// <summary>
        /// The four mesh types get default styles, and the facial scan is drawn at half opacity.
        /// Anything else falls back to the base style.
        /// </summary>
        public override Style GetStyle(eDentalObject o)
        {
            return o switch
            {
                eDentalObject.Upper_Jaw_UMesh => new Style(),
                eDentalObject.Lower_Jaw_UMesh => new Style(),
                eDentalObject.Vestibular_UMesh => new Style(),
                eDentalObject.AllInOne_UMesh => new Style(),
                eDentalObject.FacialScan_UTexMesh => new Style { Opacity = 0.5f },
                _ => base.GetStyle(o),
            };
        }

        /// <summary>
        /// Empty hook, called with each mesh and the matrix just baked into it, by both
        /// TransformNow and TransformLater.
        /// </summary>
        protected virtual void PostFreeze(eDentalObject o, Matrix4x4 m)
        {

        }

        /// <summary>
        /// Copies the matrix and resets the field before the asynchronous transform starts, so the
        /// field is already identity when SetWorld reads it.
        /// </summary>
        private Task TransformNow(List<eDentalObject> meshes, ref Matrix4x4 m)
        {
            var ta = m; m = Matrix4x4.Identity;
            return TransformNow(meshes, ta);
        }

        /// <summary>
        /// Transforms the geometry first, then calls PostFreeze and refreshes each renderer's World
        /// from the remaining pending matrices.
        /// </summary>
        private async Task TransformNow(List<eDentalObject> meshes, Matrix4x4 m)
        {
            await Transform(m, meshes).WaitUntilFinishedAndReportStatusEx();

            foreach (eDentalObject mesh in meshes)
            {
                PostFreeze(mesh, m);
                SetWorld(mesh);
            }
        }

        /// <summary>
        /// Same copy-and-reset as the TransformNow overload.
        /// </summary>
        private Task TransformLater(List<eDentalObject> meshes, ref Matrix4x4 m)
        {
            var ta = m; m = Matrix4x4.Identity;
            return TransformLater(meshes, ta);
        }

        /// <summary>
        /// Like TransformNow, but renderer worlds are not refreshed afterwards.
        /// </summary>
        private async Task TransformLater(List<eDentalObject> meshes, Matrix4x4 m)
        {
            await Transform(m, meshes).WaitUntilFinishedAndReportStatusEx();

            foreach (eDentalObject mesh in meshes)
            {
                PostFreeze(mesh, m);
            }
        }

        private async Task AlignEvent()
        {
            await AlignAsync();
        }
    }
}
