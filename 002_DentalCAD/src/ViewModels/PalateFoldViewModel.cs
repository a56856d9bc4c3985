/*
 * Edits a palate fold. A polyline output is suggested on screen, and Apply copies a palate region
 * from the jaw mesh in input slot 1 onto the gum-and-base mesh in slot 0. A copy of the slot 0
 * mesh is kept in _backupCopy, and ProcessingCoreAsync aligns the segmented region's vertices
 * against it. The backup is created on load or on the first show without one, and it is written
 * into the optional history parameters. It is swapped on restore and destroyed on cleanup.
 * Polyline edits and successful applies each add a history entry, and whether the tool can be
 * activated follows a computed chain of app-mode, antagonist and configuration properties.
 */
using System.Numerics;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Pages;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Style = Dental.VisLibPP.XMLUtils.Style;
using Dental.CAD.History;
using static Dental.Utils.BusyMessage;
using EViewProjection = Dental.VisLibPP.Application3D.D3DApp.EViewProjection;

namespace Dental.CAD.ViewModels
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Class PalateFoldViewModel
    // =========================

    #region Class PalateFoldViewModel

    //! Defines the interactions for the PalateFold editor.
    public class PalateFoldViewModel : ToolViewModelBase
    {
        public override bool SupportsOptionalHistory => true;
        public override async Task<bool> LoadPersistentCoreObjectsAsync()
        {
            // Takes the reference copy of the slot 0 mesh as it is at load time, before Apply can
            // change it.
            await BackupGumMeshAsync();
            return true;
        }

        public override async Task<bool> CleanupPersistentCoreObjectsAsync()
        {
            // Destroys the backup only if one was created; the native object is released and
            // awaited before returning.
            if (_backupCopy.IsNull() == false)
            {
                await VisLib.Core.Tools.Destroy(_backupCopy).WaitUntilFinished();
            }
            return true;
        }
        /// <summary>
        /// Key under which the serialized backup handle is stored in, and read back from, the
        /// tool's history parameters.
        /// </summary>
        public const string TagBackupCopy = "backupcopy";
        public readonly UIPropertyS<bool> PocketedUpperJaw;
        public readonly UIPropertyS<bool> ShowPocketing;
        /// <summary>
        /// Conditional property "antagonistupperjaw"; when true it forces PocketedUpperJaw to
        /// false.
        /// </summary>
        private readonly Property<bool> _ujAntagonist;
        /// <summary>
        /// Handle of the temporary copy of the slot 0 mesh; IsNull() means no backup currently
        /// exists.
        /// </summary>
        private eDentalObject _backupCopy;

        /////////////////////////////////////////////////////////////////////////////////////////////////
        // class member functions
        // ----------------------
        #region class member functions

        //! The getter for Style of each input slot.
        public override Style GetStyle(int slot, eDentalObject o)
        {
            // Slots 0 and 3 are visible but not grabbable, and slots 1, 2 and 4 are invisible.
            // Slot -1 is grabbable with the tool reference, and any other slot returns null.
            switch (slot)
            {
                case 0:
                case 3:
                    return new Style { CanGrab = false };
                case 1:
                case 2:
                    return Style.Invisible;
                case 4:
                    return Style.Invisible;
                case -1:
                    return new Style { CanGrab = true, Reference = GetReference() };
                default:
                    return null; //Hide
            }
        }
        public override void AfterInitialization()
        {
            base.AfterInitialization();
            // Loads the tool's name and icon from the "SymbolImage_PalateFold" key once base
            // initialization has run.
            GetNameAndIcon("SymbolImage_PalateFold");
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            if (show)
            {
                // A backup is made only when none exists, so later shows keep the first copy
                // instead of copying a mesh that Apply may already have changed.
                if (_backupCopy.IsNull())
                {
                    await BackupGumMeshAsync();
                }

                // Registered on DentalLineRenderer itself rather than on one renderer object; the
                // else branch removes it, so each show needs a matching hide.
                DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
                using (new RegionByResource("MessageInitialize_PalateFoldPolyline"))
                {
                    foreach (eDentalObject o in Outputs)
                    {
                        // Outputs that already exist are left alone, so a polyline the user edited
                        // is not replaced; only missing ones get a suggestion, with 0.5f passed to
                        // Suggest.
                        if (o.ExistsInSm()) continue;

                        await Tools.Tools.Suggest(new[] { o }, 0.5f, false).WaitUntilFinished();
                    }
                }
            }
            else
                DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
        }

        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            //hier backupcopy reinschreiben
            parameters.AddOrReplaceNoCase(TagBackupCopy, _backupCopy.Serialize());
            // AddOrReplaceNoCase ensures that collecting parameters again overwrites the backup
            // entry instead of duplicating it, before the base adds its own parameters.
            base.CollectOptionalParameters(parameters);
        }
        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            await base.RestoreToolStateAsync(e);
            // A missing or unparsable entry falls back to eDentalObject.Null.
            e.ParseSafely(TagBackupCopy, out eDentalObject backupCopy, eDentalObject.Null, VisLib.Extensions.ParseAseDentalObjectQ);
            // When the restored handle differs, the current backup is destroyed before the field
            // takes the new one, so the old temporary object does not linger; an equal handle is
            // kept as is.
            if (_backupCopy != backupCopy)
            {
                if (_backupCopy.IsNull() == false)
                {
                    await VisLib.Core.Tools.Destroy(_backupCopy).WaitUntilFinished();
                }
                _backupCopy = backupCopy;
            }
        }

        #endregion class member functions
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Construction/Destruction
        // ------------------------
        #region Construction/Destruction
        public override string HelpID => "VM_PalateFoldUJ";
        public PalateFoldViewModel() : this(CtorArgs.Default)
        {
        }

        public PalateFoldViewModel(CtorArgs args) : base(args)
        {
            var dataManager = DataManager.Instance;
            var baltic = BalticCore.Instance;
            _ujAntagonist = dataManager.GetConditionalProperty("antagonistupperjaw");
            // ShowPocketing is true only while the app mode is EAppMode.Tooth.
            ShowPocketing = new(UID(), UIAutoCompute.Get(Resources.AppModeProperty, (EAppMode am) => am == EAppMode.Tooth));
            // True when the upper jaw is not the antagonist, the app is in Tooth mode and
            // baltic.PocketedUpper is set, unless teeth are PremanufacturedTeeth and the base is
            // MilledLoad. For example, Tooth mode with PocketedUpper, PremanufacturedTeeth and any
            // other base gives true.
            PocketedUpperJaw = new UIPropertyS<bool>(UID(),
               UIAutoCompute.Get(
                _ujAntagonist,
                ShowPocketing,
                baltic.PocketedUpper,
                baltic.UpperTeethConfiguration,
                baltic.UpperBaseConfiguration,
                (a, b, c, d, e) =>
                    !a && b && c && // !UJ && Pocketing && PocketedUJ
                    (d != ETeethConfiguration.PremanufacturedTeeth || e != EBaseConfiguration.MilledLoad) // !(PremanufacturedTeeth && MilledLoad)
                    ));

            // Activation is the inverse of PocketedUpperJaw, so a change in any of its five inputs
            // re-evaluates whether the tool can be used.
            CanActivateTool = new UIPropertyS<bool>(UID(), UIAutoCompute.Get(
                    PocketedUpperJaw,
                    (pocketsGenerated) => !pocketsGenerated)); //if the pockets are already, then approx tool should be disabled

            ApplyCommand = new AsyncRelayCommand(RCCA(), ApplyClickAsync);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            PreferredView = EViewProjection.TopAlternativeView;
        }

        public IRelayCommand ApplyCommand { get; }

        #endregion Construction/Destruction

        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Command Callbacks
        // -----------------

        #region Command Callbacks

        protected async Task<bool> ProcessingCoreAsync()
        {
            eDentalObject gumAndBaseMesh = GetInputSlotItem(0);
            eDentalObject jawMesh = GetInputSlotItem(1);
            _ = GetInputSlotItem(2);
            eDentalObject dentureBorder = GetInputSlotItem(4);
            eDentalObject polyline = Outputs.FirstOrDefault();

            Matrix4x4 m = Matrix4x4.Identity;
            // For a duplicate jaw mesh, m combines the inverse of the duplicate's total transform
            // with the original jaw's total transform. A missing transform counts as Identity, and
            // when m stays Identity the transform step below is skipped.
            if (jawMesh.HasIndexType(eDentalObject.Index_Duplicate))
            {
                eDentalObject src = jawMesh.IsUpper() ? eDentalObject.Upper_Jaw_UMesh : eDentalObject.Lower_Jaw_UMesh;
                m = await VisLib.Core.Tools.GetTotalTransformAsync(src) ?? Matrix4x4.Identity;
                Matrix4x4 srcM = await VisLib.Core.Tools.GetTotalTransformAsync(jawMesh) ?? Matrix4x4.Identity;
                m = srcM.InvertM() * m;
            }
            //1. Segment polyline, get mesh region
            var task = new DispatchedParallelTask(
                t =>
                {
                    // Each native call ends the task body through FailTaskIf on failure. The steps
                    // segment a region from the polyline, dilate it by 2 on the gum-and-base mesh,
                    // then align those vertices against the backup.
                    if (t.FailTaskIf(Core3D_WinRT.API.segmentMeshRegion((ulong)polyline, -1, out int[] segment), "segmentMeshRegion", gumAndBaseMesh)) return;
                    if (t.FailTaskIf(Core3D_WinRT.API.dilateMeshSegment((ulong)gumAndBaseMesh, segment, 2, out segment), "dilateMeshSegment", gumAndBaseMesh)) return;
                    if (t.FailTaskIf(Core3D_WinRT.API.alignMeshVertices((ulong)_backupCopy, (ulong)gumAndBaseMesh, segment), "alignMeshVertices", gumAndBaseMesh)) return;

                    // The TemporaryDentalCopy made from the jaw mesh receives the transform m, and
                    // `using` disposes it when the task body ends.
                    using var e = new TemporaryDentalCopy(t, eDentalObject.Tmp, jawMesh);
                    if (!m.IsIdentity && t.FailTaskIf(Core3D_WinRT.API.transform(e.Cast, m.ToArray()), "transform", e.Handle)) return;

                    // The final call needs no early return; its failure is still recorded through
                    // FailTaskIf.
                    t.FailTaskIf(Core3D_WinRT.API.copyPalateFromJaw((ulong)gumAndBaseMesh, (ulong)polyline, e.Cast, (ulong)dentureBorder), "copyPalateFromJaw", gumAndBaseMesh);
                },
                   new[] { polyline, jawMesh, dentureBorder, _backupCopy }, new[] { gumAndBaseMesh });

            // The status is true only if no FailTaskIf call marked the task as failed.
            return await task.WaitUntilFinishedAndReportStatus();
        }

        private async Task ApplyClickAsync()
        {
            using (new RegionByResource("Message_PalateFold_Apply"))
            {
                // History is recorded only after a successful apply, so a failed apply adds no
                // entry.
                if (await ProcessingCoreAsync())
                {
                    await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_PalateFold_Apply");
                }
            }
        }

        #endregion Command Callbacks
        private async Task BackupGumMeshAsync()
        {
            // If creating the temporary object yields Null, no copy is made and _backupCopy stays
            // Null.
            _backupCopy = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.Tmp, false, true);
            if (_backupCopy.IsNull() == false)
            {
                // The current slot 0 mesh is copied into the new temporary object, and the copy is
                // awaited before returning.
                await VisLib.Core.Tools.Copy(new[] { GetInputSlotItem(0) }, new[] { _backupCopy }).WaitUntilFinished();
            }

        }

        /////////////////////////////////////////////////////////////////////////////////////////////////
        /// Helper functions
        /// ----------------
        /// <summary>
        /// This callback is registered on a content change of the polyline
        /// </summary>
        private Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs e)
        {
            // Actions other than the three below leave the text empty, yet a history item is still
            // added with it.
            string optionalInformation = string.Empty;
            switch (e.Action)
            {
                case VisLib.Messages.EActionTaken.Changed: optionalInformation = "HistoryItem_Move_Point"; break;
                case VisLib.Messages.EActionTaken.Added: optionalInformation = "HistoryItem_Add_Point"; break;
                case VisLib.Messages.EActionTaken.Deleted: optionalInformation = "HistoryItem_Delete_Point"; break;
            }

            return HistoryManager.AddHistoryItemAsync(this, optionalInformation);
        }
    }
    #endregion Class PalateFoldViewModel
}
