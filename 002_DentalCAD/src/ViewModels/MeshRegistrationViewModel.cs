/*
 * Runs a registration step that aligns a lower jaw mesh, an upper jaw mesh and an optional
 * vestibular STL addon against a fixed mesh taken from input slot 0. A flip control adapter lists
 * the modes held in _modes. Picking one sets RegistrationMode, whose change handler reassigns the
 * moving and fixed objects (Dst and Src) and clears the picked points. SyncModesAsync rebuilds the
 * mode list whenever the addon appears or disappears, and it always falls back to the Both
 * overview. When execution succeeds, the jaw transforms are copied onto the hidden slots 3 and 4.
 * History items carry the mode and the addon handle, and RestoreToolStateAsync reads them back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using System.Numerics;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Controls;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Application3D;
using XMLUtils = Dental.VisLibPP.XMLUtils;

using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Application3D;

using Dental.CAD.Tools;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.Messages;
using Dental.CAD.Manager;
using Dental.CAD.History;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// This ViewModel manages a workflow
    /// for registering an upper and a lower jaw mesh
    /// in a pair of these. It derives from RegistrationViewModelBase.
    /// </summary>
    public sealed class MeshRegistrationViewModel : RegistrationViewModelBase, IFlipControlledVM
    {
        /// <summary>
        /// A display mode for this view model.
        /// </summary>
        public enum ERegistrationMode
        {
            Undefined = -1,
            Upper = 0,
            Lower = 1,
            Both = 2,
            Vestibulars = 3
        }

        /// <summary>
        /// Dictionary keys under which CollectOptionalParameters stores the mode and the addon
        /// handle and RestoreToolStateAsync reads them back; AddOrReplaceNoCase is used when
        /// storing them.
        /// </summary>
        public const string TagRegistrationMode = "registrationmode";
        public const string TagVestibularAddon = "vestibularaddon";

        /// <summary>
        /// Property RegistrationMode, change side display mode for this ViewModel.
        /// </summary>
        public readonly AsyncUIPropertyS<ERegistrationMode> RegistrationMode;
        /// <summary>
        /// True only while the Both overview is shown; the constructor registers it through
        /// AddCondition.
        /// </summary>
        public readonly UIPropertyS<bool>                   ReturnedToOverview;
        
        /// <summary>
        /// Handle of the loaded vestibular mesh, eDentalObject.Null while none is loaded;
        /// DisposeAddonAsync resets it after destroying the object.
        /// </summary>
        private eDentalObject _vestibularAddon = eDentalObject.Null;

        /// <summary>
        /// Renderer of the addon; a non-null value adds the Vestibulars mode in SyncModesAsync and
        /// is required by the join command's enable condition.
        /// </summary>
        public readonly Property<RendererBase> VestibularAddonR  = new(); 

        #region IFlipControlledVM

        /// <summary>
        /// Item source of the flip adapter, handed over by reference in GetAdapterDataOnce;
        /// SyncModesAsync rebuilds it with Both first, then Upper, Lower and, when an addon exists,
        /// Vestibulars.
        /// </summary>
        private readonly ObservableCollection<ERegistrationMode> _modes = [];
        /// <summary>
        /// Adapter indices the user has selected at least once; cleared in OnShowAsync and filled
        /// completely by VerifyAllAsync.
        /// </summary>
        private readonly ObservableCollection<int> _verifiedIndices = [];

        public readonly FlipControlAdapter<ERegistrationMode> Adapter;

        /// <summary>
        /// Derived from the count of verified indices compared with AdapterMaxIndex, e.g. a max
        /// index reading 3 and verified indices {0, 1, 2} give 3 &gt;= 3, so true.
        /// </summary>
        public readonly UIPropertyS<bool> VerifiedEverything;

        public MeshRegistrationViewModel()
            : this(CtorArgs.Default)
        {
        }

        public MeshRegistrationViewModel(CtorArgs args)
            : base(args)
        {
            // The adapter must be built first, because AdapterMaxIndex, which is mirrored from it
            // just below, is needed by VerifiedEverything.
            Adapter = new FlipControlAdapter<ERegistrationMode>(
                GetAdapterDataOnce(), AdapterCallbackAsync, AdapterText
            );

            Translator = new FlipControlTranslator(AdapterTextByIndex);
            AdapterMaxIndex = Adapter.MaxIndex;
            AdapterTextLabel = Adapter.Text;
            AdapterSelectedIndex = Adapter.SelectedIndex;
            CanSwitch = Adapter.CanSwitch;
            ContainsMultipleItems = new(UID(nameof(ContainsMultipleItems)), null);
            // Copies the adapter's ContainsMultipleItems one way into this view model's property;
            // the setter object itself is not kept.
            _ = new PropertyOneWaySetter<bool>(Adapter.ItemsCW.ContainsMultipleItems, ContainsMultipleItems);

            var verificationWatcher = new CollectionWatcher<int>(_verifiedIndices);
            VerifiedEverything = new(UID(nameof(VerifiedEverything)), UIAutoCompute.Get(verificationWatcher.Count, AdapterMaxIndex, (has, must) => has >= must));

            // Starts in Both; each change runs OnRegistrationModeChangedAsync.
            RegistrationMode = new AsyncUIPropertyS<ERegistrationMode>(
                UID(nameof(RegistrationMode)),
                new AsyncUIPropertyCA<ERegistrationMode>(OnRegistrationModeChangedAsync, null, ERegistrationMode.Both)
            );

            // Both pair flags are false only in the Both overview and true in every single-object
            // mode.
            ShowPair = new Property<bool>(
                AutoCompute.Get(RegistrationMode, r => ERegistrationMode.Both != r)
            );

            ShowAlignedPair = new UIPropertyS<bool>(
                UID(nameof(ShowAlignedPair)), UIAutoCompute.Get(RegistrationMode, r => ERegistrationMode.Both != r)
            );

            // Loading an addon is offered only in the Both overview.
            var showVestibularAddonCmd = new Property<bool>(
                AutoCompute.Get(RegistrationMode, r => ERegistrationMode.Both == r)
            );

            LoadVestibularAddonCmd = new AsyncRelayCommand(
                RCCA(nameof(LoadVestibularAddonCmd)),
                new AsyncRelayCommand.CA(true, showVestibularAddonCmd),
                LoadVestibularAddonImplAsync
            );

            // Joining needs Both or Vestibulars mode and a loaded addon renderer; e.g. Upper mode
            // with an addon yields false.
            var joinVestibularAddonCmd = new Property<bool>(
                AutoCompute.Get(RegistrationMode, VestibularAddonR, (r, v) => (r == ERegistrationMode.Both || r == ERegistrationMode.Vestibulars) && v != null)
            );

            JoinVestibularAddonCmd = new AsyncRelayCommand(
                RCCA(nameof(JoinVestibularAddonCmd)),
                new AsyncRelayCommand.CA(true, joinVestibularAddonCmd),
                JoinVestibularAddonImplAsync
            );

            var jawMeshesExist = new Property<bool>();
            // Filled once here from whether ObjectMJaws exists in the scene manager;
            // CanActivateTool is its negation.
            jawMeshesExist.Set(Dental.VisLib.Extensions.ExistsInSm(eDentalObject.ObjectMJaws), false, true, true);

            CanActivateTool = new UIPropertyS<bool>(
                UID(nameof(CanActivateTool)), UIAutoCompute.Get(jawMeshesExist, exists => !exists)
            );

            ReturnedToOverview = new(UID(nameof(ReturnedToOverview)), UIAutoCompute.Get(RegistrationMode, r => ERegistrationMode.Both == r));

            // The overview flag becomes an extra condition of the tool through the base class.
            AddCondition(ReturnedToOverview);
        }


        /// <summary>
        /// Sets name and icon of this tool.
        /// </summary>
        public override void AfterInitialization()
        {
            // Base initialization runs before the tool's name and icon are looked up.
            base.AfterInitialization();
            
            GetNameAndIcon("SymbolImageRegistration");
        }

        /// <summary>
        /// Creates a new renderer of a vestibular scan addon.
        /// </summary>
        private async Task LoadVestibularAddonImplAsync()
        {
            // The picker is limited to .stl files; a cancelled pick leaves file null.
            var file = 
                await DataStorage.PickFileAsync(new(), exts: [".stl"]);

            using var _ = new RegionByResource("MessageStep_Registration_LoadingVestibular", false);
            // Any current addon is removed before the null check, so even a cancelled pick clears
            // a previously loaded addon.
            await DisposeAddonAsync();

            if (file is not null)
            {
                var app     = App.Current.D3DMain;
                // Loads the STL into the geometry manager; a null result means no object was
                // created, and the step ends there.
                var addon   = await Dental.VisLib.Core.Tools.SetMeshEx(file, app.GeometryManager).WaitUntilFinishedAndGetResult();

                if (addon is not null)
                {
                    // The handle is stored before the renderer is looked up, because GetRenderer
                    // takes this handle.
                    _vestibularAddon = addon.Value;
                    VestibularAddonR.Set(app.GetRenderer<RendererBase>(_vestibularAddon));

                    await (VestibularAddonR.Value?.RefreshToStyle()).AwaitIfNonNull();
                    // Adds the Vestibulars mode to the adapter and returns the selection to Both.
                    await SyncModesAsync();
                }
            }
        }            

        /// <summary>
        /// Merges the vestibular addon into the fixed mesh.
        /// </summary>
        private async Task JoinVestibularAddonImplAsync()
        {
            // The busy region covers the whole join, including the history step.
            using var _ = new RegionByResource("MessageStep_Registration_JoiningVestibular", false);

            if (VestibularAddonR.Value is not null)
            {
                var vMesh = VMesh;
                // The fixed mesh is passed as both the first and the last argument, together with
                // the addon handle; the step waits until the task finishes and then checks
                // Succeeded.
                var task = Tools.Tools.AddMeshes(vMesh, _vestibularAddon, vMesh);
                await task.WaitUntilFinished();

                if (task.Succeeded)
                {
                    // Refetches the fixed mesh so the scene shows its changed geometry.
                    await App.Current.D3DMain.FetchObjectAsync(vMesh);

                    // The deletion message and history generation are switched off so that
                    // returning to Both and disposing the addon do not produce their own history
                    // items or prompts.
                    var stateShowMessage = ShowDeletionMessage;
                    ShowDeletionMessage = false;
                    var stateHistoryGeneration = SkipHistoryGeneration;
                    SkipHistoryGeneration = true;

                    await SetAsync(ERegistrationMode.Both, true);
                    await DisposeAddonAsync();

                    // SkipHistoryGeneration is restored before AddHistoryAsync, because that
                    // method returns early while the flag is set; reversing the order would drop
                    // the JoinedVestibulars item.
                    SkipHistoryGeneration = stateHistoryGeneration;
                    await AddHistoryAsync(EReason.JoinedVestibulars);

                    ShowDeletionMessage = stateShowMessage;
                }
                else
                {
                    // A failed merge keeps the addon and the mode unchanged and only informs the
                    // user.
                    await MainViewModel.InformationDialogByResources(
                        "MessageStep_Registration_JoiningFailedTitle", "MessageStep_Registration_JoiningFailed");
                }
            }
        }

        public IRelayCommand LoadVestibularAddonCmd { get; }
        public IRelayCommand JoinVestibularAddonCmd { get; }

        /// <summary>
        /// Collects the RegistrationMode and the vestibular addon.
        /// </summary>
        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);

            // Stores the enum value and the raw addon handle; a Null handle marks that no addon
            // was loaded.
            parameters.AddOrReplaceNoCase(TagRegistrationMode, RegistrationMode.Value);
            parameters.AddOrReplaceNoCase(TagVestibularAddon, _vestibularAddon);
        }

        /// <summary>
        /// Retrieves the vestibular addon and the RegistrationMode from given history item
        /// and updates the UI accordingly.
        /// </summary>
        protected async override Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // Without history, restore does nothing, and IsRestoring is not touched.
            if (!UseHistory)
                return;

            using var _ = new RegionByResource("MessageStep_Registration_Restore", false);
            // While IsRestoring is true, AddHistoryAsync returns without adding items, so the mode
            // changes below leave no history.
            IsRestoring = true;

            // A missing or unreadable entry falls back to eDentalObject.Null, which takes the
            // branch that removes any addon renderer.
            e.ParseSafelyAndMigrate(TagVestibularAddon, out _vestibularAddon, eDentalObject.Null);

            await RemoveAllPointsAsync();

            // A stored addon gets its renderer by fetching the object again; SyncModesAsync then
            // adds the Vestibulars mode.
            if (!_vestibularAddon.IsNull())
            {
                VestibularAddonR.Set(await App.Current.D3DMain.FetchObjectAsync(_vestibularAddon));

                await (VestibularAddonR.Value?.RefreshToStyle()).AwaitIfNonNull();
                await SyncModesAsync();
            }
            else
            {
                // Without a stored addon, any renderer left from before is disposed and cleared,
                // so the mode list shrinks to three entries.
                await (VestibularAddonR.Value?.DisposeAsync()).AwaitIfNonNull();
                VestibularAddonR.Set(null);

                await SyncModesAsync();
            }

            // Synchronize ui status.
            e.ParseSafely(TagRegistrationMode, out ERegistrationMode index, ERegistrationMode.Both, Conversions.AsEnum<ERegistrationMode>);
            await SetAsync(index, true);
            // Base restore runs after the mode, objects and adapter selection are in place.
            await base.RestoreToolStateAsync(e);

            IsRestoring = false;
        }

        /// <summary>
        /// Returns the fixed mesh.
        /// </summary>
        private eDentalObject VMesh => GetInputSlotItem(0);

        /// <summary>
        /// Returns active lower jaw mesh.
        /// </summary>
        private eDentalObject LjMesh => GetInputSlotItem(1);

        /// <summary>
        /// Returns active upper jaw mesh.
        /// </summary>
        private eDentalObject UjMesh => GetInputSlotItem(2);

        /// <summary>
        /// Return true if the fixed mesh and at least one jaw mesh exist in scene manager.
        /// </summary>
        public override bool CanUse() => VMesh.ExistsInSm() && 
                                        (UjMesh.ExistsInSm() || LjMesh.ExistsInSm());

        /// <summary>
        /// Applies the generated transformation to the moving mesh.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            // Transforms are copied only when the base registration reports success.
            bool result = await base.ExecuteCoreAsync();

            if (result)
            {
                // The registered lower jaw's total transform is applied to the mesh in hidden slot
                // 3.
                var lM = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(LjMesh);
                if (lM.HasValue)
                {
                    var m = GetInputSlotItem(3);
                    // compensate for the mesh's existing transform
                    var preM = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(m);
                    // Removes what slot 3 already carries; with pure translations, an existing
                    // shift of (5,0,0) and a target of (8,0,0) give inverse(5,0,0) times (8,0,0),
                    // i.e. a shift of (3,0,0).
                    if (preM.HasValue)
                        lM = preM.Value.InvertM() * lM.Value;
                    // Any failed transform turns the overall result false, but the other jaw is
                    // still processed.
                    result &= await Dental.VisLib.Core.Tools.Transform(lM.Value, m).WaitUntilFinishedAndReportStatusEx();
                }
                
                // Same steps for the upper jaw, whose transform goes to the hidden slot 4.
                var uM = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(UjMesh);
                if (uM.HasValue)
                {
                    var m = GetInputSlotItem(4);
                    // compensate for the mesh's existing transform
                    var preM = await Dental.VisLib.Core.Tools.GetTotalTransformAsync(m);
                    if (preM.HasValue)
                        uM = preM.Value.InvertM() * uM.Value;
                    result &= await Dental.VisLib.Core.Tools.Transform(uM.Value, m).WaitUntilFinishedAndReportStatusEx();
                }

                // This attribute is set after a successful base execution, even if a transform
                // above failed; it stops ReorientAsync from moving the meshes again and sets
                // SkipExpertInteraction on later shows.
                StateMachine.Instance.AddAttribute("meshesregisteredtogether");
            }
            return result;
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            // Every visibility change rebuilds the modes and returns to Both, and it also removes
            // any earlier popup.
            await SyncModesAsync();
            D3DApp.RemovePopup(ref PopupID);

            if (show)
            {
                // The alignment check runs only for separate scans, not for an all-in-one scan.
                if (!Dental.CAD.Manager.DataManager.Instance.AllInOneScan)
                {
                    // Can the scans be aligned at all?
                    var result = await Tools.Tools.AreMeshesAligned(eDentalObject.ObjectM1, eDentalObject.ObjectM2, eDentalObject.ObjectM0).WaitUntilFinishedAndGetResult();

                    // The popup appears only when the check returns a definite false; a null
                    // result shows nothing.
                    if (result.HasValue && !result.Value)
                        PopupID = D3DApp.AddPopup(Resources.GetString("RegistrationProblemDetected"), -1);
                }
            }

            await base.OnVisibilityChanged(show);

            if (show)
            {
                // Expert interaction is skipped when the meshes were registered together before.
                SkipExpertInteraction.Set(StateMachine.Instance.TestAttribute("meshesregisteredtogether"));
                await ReorientAsync();
            }
        }

        private async Task SyncModesAsync()
        {
            // Both is always index 0, followed by Upper and Lower; the addon mode is appended
            // last.
            List<ERegistrationMode> modes = [ERegistrationMode.Both, ERegistrationMode.Upper, ERegistrationMode.Lower];
            if (VestibularAddonR.Value != null)
                modes.Add(ERegistrationMode.Vestibulars);

            await _modes.SyncCollectionAsync(modes);
            // Each rebuild resets the selection to the overview.
            await SetAsync(ERegistrationMode.Both);
        }

        public override string HelpID => "VM_MeshRegistration";

        /// <summary>
        /// Puts the objects of this ViewModel in place.
        /// </summary>
        private async Task ReorientAsync()
        {
            var app = App.Current.D3DMain;

            // Reorientation needs the fixed mesh and both jaw meshes in the scene; otherwise
            // nothing is fetched either.
            if (!(UjMesh.ExistsInSm() && LjMesh.ExistsInSm()) || !VMesh.ExistsInSm())
                return;

            // do not reorient while history is being restored
            if (HistoryManager.Instance.IsRestoring)
                return;

            // The suggested view transform and the centering are applied only before the first
            // successful registration; afterwards only the objects are refetched.
            if (!StateMachine.Instance.TestAttribute("meshesregisteredtogether"))
            {
                eDentalObject[] os = [VMesh, UjMesh, LjMesh];
                var t = await Dental.VisLib.Core.Tools.SuggestJawMeshViewRaw(os);
                // One suggested transform is applied to all three meshes together, so their
                // relative placement is kept.
                await Dental.VisLib.Core.Tools.Transform(t, os, true).WaitUntilFinishedAndReportStatusEx();
                await Dental.VisLib.Core.Tools.Center(os).WaitUntilFinishedAndReportStatusEx();
            }

            // Fetches the fixed mesh, both jaws and the addon handle, which may be Null.
            await app.FetchCoreObjectsAsync(GetObjects());
        }

        /// <summary>
        /// Stores verified registration back in source scan.
        /// </summary>
        private async Task UpdateSourceScanFile()
        {
            try
            {
                // Both scan file names must be non-empty and present in the project folder,
                // otherwise nothing is written.
                var pf = DataStorage.ProjectFolder.Value;
                string fileU = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_UpperJaw);
                string fileL = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_LowerJaw);

                if (!string.IsNullOrEmpty(fileU) && !string.IsNullOrEmpty(fileL) &&
                    await DataStorage.IsFilePresent(pf, fileU) && await DataStorage.IsFilePresent(pf, fileL))
                {
                    var u = await pf.GetFileAsync(fileU);
                    var l = await pf.GetFileAsync(fileL);

                    // Both source files are updated concurrently, each from its registered mesh
                    // object.
                    _ = await new[]
                    {
                        Tools.Tools.UpdateSourceScanFile(pf, u.Name, eDentalObject.ObjectMURegistered),
                        Tools.Tools.UpdateSourceScanFile(pf, l.Name, eDentalObject.ObjectMLRegistered)
                    }.WhenAllNonNull();
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so finalizing the tool goes on.
                RunningLog.Instance.WriteLine("Loading tool encountered an exception:\r\n{0}", ex);
            }
        }

        public override VisLibPP.XMLUtils.Style GetStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                // Slots 3 and 4 hold the meshes that receive the copied transforms and are never
                // drawn with their own style.
                case 3:
                case 4:

                    // Hide unused slots.
                    return VisLibPP.XMLUtils.Style.Invisible;
            }

            return base.GetStyle(slot, o);
        }

        public override VisLibPP.XMLUtils.Style GetStyle(RendererBase r)
        {
            if (r == VestibularAddonR.Value)
            {
                // The addon's style is built from whether the mode is Vestibulars or Both and is
                // always grabbable.
                return new(RegistrationMode.Value == ERegistrationMode.Vestibulars || RegistrationMode.Value == ERegistrationMode.Both)
                {
                    CanGrab = true
                };
            }

            return base.GetStyle(r);
        }

        protected override eDentalObject GetMovingObject()
        {
            // The moving object follows the mode: upper jaw, lower jaw or addon; Both has no
            // moving object and returns Null.
            switch (RegistrationMode.Value)
            {
                case ERegistrationMode.Upper:
                    return UjMesh;
                case ERegistrationMode.Lower:
                    return LjMesh;   
                case ERegistrationMode.Vestibulars:
                    return _vestibularAddon;
            }

            return eDentalObject.Null;
        }

        protected override eDentalObject GetFixedObject()
        {
            // The fixed mesh from slot 0 is the target in every mode.
            return VMesh;
        }

        protected override ViewSettings GetFixedView()
        {
            // The fixed view is the opposite half: Upper uses the lower half, while Lower and
            // Vestibulars use the upper half; Both uses the global view.
            switch (RegistrationMode.Value)
            {
                case ERegistrationMode.Upper:
                    return App.Current.D3DMain.LowerHalfView;
                case ERegistrationMode.Lower:
                    return App.Current.D3DMain.UpperHalfView;
                   
                case ERegistrationMode.Vestibulars:
                    return App.Current.D3DMain.UpperHalfView;
            }

            return App.Current.D3DMain.GlobalView;
        }

        protected override eDentalObject GetUpperViewObject()
        {
            // In Upper mode the upper jaw sits in the top view; in Lower and Vestibulars the fixed
            // mesh is shown there instead.
            switch (RegistrationMode.Value)
            {
                case ERegistrationMode.Upper:
                    return UjMesh;
                case ERegistrationMode.Lower:   
                case ERegistrationMode.Vestibulars:
                    return VMesh;
            }

            return eDentalObject.Null;
        }

        protected override eDentalObject GetLowerViewObject()
        {
            // The bottom view shows the fixed mesh in Upper mode and the moving object in Lower
            // and Vestibulars mode; Both gives Null.
            switch (RegistrationMode.Value)
            {
                case ERegistrationMode.Upper:
                    return VMesh;
                case ERegistrationMode.Lower:
                    return LjMesh;
                case ERegistrationMode.Vestibulars:
                    return _vestibularAddon;
            }

            return eDentalObject.Null;
        }

        protected override IList<eDentalObject> GetObjects()
        {
            // The addon handle is included even when it is Null.
            return [VMesh, LjMesh, UjMesh, _vestibularAddon];
        }

        /// <summary>
        /// Pair of jaw meshes is presented unless the overview is shown.
        /// </summary>
        public override UIPropertyS<bool> ShowAlignedPair { get; }

        /// <summary>
        /// Pair of jaw meshes is presented unless the overview is shown.
        /// </summary>
        public override Property<bool> ShowPair { get; }

        /// <summary>
        /// Add history item containing meta data of this tool.
        /// </summary>
        protected override Task AddHistoryAsync(EReason reason)
        {
            // Only FineAligned and JoinedVestibulars produce items, so the ChangedJaws call from
            // the mode change handler adds nothing here; restoring, an inactive tool, skipped
            // generation or disabled history also return at once.
            if ((reason is not (EReason.FineAligned or EReason.JoinedVestibulars))
                || IsRestoring || !Operates || SkipHistoryGeneration || !UseHistory)
                return Task.CompletedTask;

            // The fine alignment flag is true only for FineAligned and false for a joined addon.
            var parameters = new Dictionary<string, object>
            {
                { TagFineAlignment, reason == EReason.FineAligned }
            };

            return HistoryManager.AddHistoryItemAsync(this, GetHistoryCode(reason), parameters);
        }

        protected override async Task ResetObjectsPairAsync()
        {
            // Resetting the pair means returning to the Both overview.
            await SetAsync(ERegistrationMode.Both);
        }

        /// <summary>
        /// Updates registration of source scan.
        /// </summary>
        protected override async Task FinalizeToolAsync()
        {
            // Finalizing writes the registration back into both source scan files.
            await UpdateSourceScanFile();
        }

        protected override async Task DisposeAddonAsync()
        {
            // Without an addon this returns before SyncModesAsync, so the mode list and selection
            // stay unchanged.
            if (_vestibularAddon.IsNull())
                return;

            // The object is destroyed before the renderer and the handle are cleared, while the
            // handle is still valid.
            await App.Current.D3DMain.SafeDestroyObjectAsync(_vestibularAddon);

            VestibularAddonR.Set(null);
     
            _vestibularAddon = eDentalObject.Null;

            // Removes the Vestibulars mode and returns to Both.
            await SyncModesAsync();
        }

        /// <summary>
        /// Returns the live collection, so later rebuilds by SyncModesAsync reach the adapter
        /// directly.
        /// </summary>
        private ObservableCollection<ERegistrationMode> GetAdapterDataOnce() => _modes;

        private async Task AdapterCallbackAsync(ERegistrationMode selValue, int selIndex)
        {
            // Records each selected index once; -1, meaning no selection, is never recorded.
            if (-1 != selIndex && !_verifiedIndices.Contains(selIndex))
                await _verifiedIndices.UIAddAsync(selIndex);

            await AdapterCallbackImplAsync(selValue, selIndex);
        }

        private Task AdapterCallbackImplAsync(ERegistrationMode selValue, int selIndex)
            => RegistrationMode.SetAsync(selValue);

        /// <summary>
        /// The property is set first, running the change handler, and then the adapter selection;
        /// enforce is passed to both calls.
        /// </summary>
        private async Task SetAsync(ERegistrationMode value, bool enforce = false)
        {
            await RegistrationMode.SetAsync(value, enforce);
            await Adapter.SetSelectedItemAsync(value, false, enforce);
        }

        /// <summary>
        /// Labels come from resources per mode; Undefined or any other value yields an empty
        /// string.
        /// </summary>
        private string AdapterText(ERegistrationMode selValue, int index, int __)
        {
            switch (selValue)
            {
                case ERegistrationMode.Upper:
                    return Resources.GetString("MeshRegistration_Button_UpperJaw_Content");
                case ERegistrationMode.Lower:
                    return Resources.GetString("MeshRegistration_Button_LowerJaw_Content");
                case ERegistrationMode.Both:
                    return Resources.GetString("MeshRegistration_Button_RegistrationOverView_Content");
                case ERegistrationMode.Vestibulars:
                    return Resources.GetString("MeshRegistration_Button_RegistrationVestibulars_Content");
            }
            return string.Empty;
        }

        public ISyncPropertyByType<int> AdapterMaxIndex
        {
            get;
        }

        public ISyncPropertyByType<string> AdapterTextLabel
        {
            get;
        }

        public IAsyncPropertyByType<int> AdapterSelectedIndex
        {
            get;
        }

        /// <summary>
        /// The adapter may select the same item again but may not be left without a selection.
        /// </summary>
        public bool AllowReiteration => true;
        public bool AllowNoSelection => false;
        public UIPropertyS<bool> ContainsMultipleItems { get; }
        public UIPropertyS<bool> CanSwitch { get; }

        /// <summary>
        /// Switch conditions are forwarded unchanged to the adapter.
        /// </summary>
        public void AddCanSwitchCondition(IPropertyByType<bool> b) => Adapter.AddCondition(b);

        public void AddCanSwitchCondition(IPropertyByType<bool?> b) => Adapter.AddCondition(b);

        public void ClearCanSwitchConditions() => Adapter.ClearConditions();

        public override async Task OnShowAsync()
        {
            await base.OnShowAsync();
            // Verification starts over on each show, so VerifiedEverything becomes false until the
            // modes are visited again.
            await _verifiedIndices.UIClearAsync();
        }

        public Task VerifyAllAsync()
        {
            // Marks indices 0 to AdapterMaxIndex minus one as verified, e.g. a max index of 4
            // gives {0, 1, 2, 3}.
            var all = Enumerable.Range(0, AdapterMaxIndex.ReadonlyValue).ToArray();
            return _verifiedIndices.SyncCollectionAsync(all);
        }

        public FlipControlTranslator Translator
        {
            get;
        }

        /// <summary>
        /// An index outside the items, e.g. 7 with three items, falls back to the Upper label.
        /// </summary>
        private string AdapterTextByIndex(int index) => AdapterText(index is >= 0 && index < Adapter.Items.Count ? Adapter.Items[index] : ERegistrationMode.Upper, index, -1);

        private async Task OnRegistrationModeChangedAsync(bool enforce, AsyncUIPropertyBase<ERegistrationMode> self)
        {
            // History generation is paused while points are removed, so the removal does not
            // record an item on its own.
            bool set = SkipHistoryGeneration;
            SkipHistoryGeneration = true;

            // The moving object goes to Dst and the fixed object to Src, both chosen from the new
            // mode.
            Dst = GetMovingObject();
            Src = GetFixedObject();

            // The returned flag tells whether points were removed and decides the ChangedJaws call
            // below.
            bool shouldGenerateHistory = await RemoveAllPointsAsync();

            SkipHistoryGeneration = set;
            // The UI state is refreshed only after the flag is restored.
            await SetUIStateAsync(true);

            if (shouldGenerateHistory)
            {
                await AddHistoryAsync(EReason.ChangedJaws);
            }
        }
        #endregion
    }
}
