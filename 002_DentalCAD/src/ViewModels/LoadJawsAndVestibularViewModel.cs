/*
 * A view model step that loads the upper and lower jaw scans plus an aesthetic-plate scan into the
 * vestibular slot, or a single all-in-one scan instead. AutoLoadAsync first lets the base class
 * load the jaws, then searches the scan files by name for the plate and, if the jaws or plate
 * fail, for an all-in-one file. Each mesh goes through LoadMeshAsync, which clears the slot, loads
 * it, destroys the meshes the all-in-one excludes (or the reverse), realigns and records a history
 * entry. ExecuteCoreAsync writes the chosen flags, antagonist conditions and a combined scan hash
 * back to the shared DataManager.
 */
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;

namespace Dental.CAD.ViewModels;


public partial class LoadJawsAndVestibularViewModel : LoadJawsViewModel {
    /// <summary>
    /// Mirrors DataManager.FunctionalImpression: it is refreshed from the DataManager each time the
    /// view is shown and written back to it in ExecuteCoreAsync.
    /// </summary>
    public readonly UIPropertyS<bool> IsFunctionalImpression;


    public LoadJawsAndVestibularViewModel() : this(CtorArgs.Default) {
    }


    public LoadJawsAndVestibularViewModel(CtorArgs args) : base(args) {
        // Replaces whatever conditions the base constructor registered with just these two.
        ClearConditions();
        AddCondition(Aligned);
        AddCondition(AllMeshes);

        IsFunctionalImpression = new UIPropertyS<bool>(UID(nameof(IsFunctionalImpression)));
    }


    public override async Task OnVisibilityChanged(bool show) {
        await base.OnVisibilityChanged(show);

        if (show) {
            IsFunctionalImpression.Set(DataManager.Instance.FunctionalImpression, false, true, true);
        }
    }
    
    
    public override void ResetToStandardView() {
        base.ResetToStandardView();

        // Set after the base reset so that the front view takes precedence over the base class's
        // choice.
        PreferredView = D3DApp.EViewProjection.FrontView;
    }


    protected override async Task<bool> AutoLoadAsync(Func<Task> epilogue) {
        // The jaws are loaded first; their result seeds jawsOk, which the plate result then
        // narrows.
        var jawsOk = await base.AutoLoadAsync(null);

        var allInOneMeshOk = false;

        try {
            var files = await QueryGeometryFiles();

            if (files != null) {
                if (NeedsBothJawsAndVestibular.Value) {
                    // query scan files for aesthetic plate files
                    LTSFile? aesteticPlateFile = null;

                    // Because of ??=, the first extension with a match wins and later extensions
                    // are not searched; for each extension the "aesteticplate" spelling is tried
                    // before "aestheticplate".
                    foreach (var ext in SupportedExtensions) {
                        aesteticPlateFile ??= FindFile($"aesteticplate{ext}", files) ??
                                              FindFile($"aestheticplate{ext}", files);
                    }

                    // The file may still be null here if no name matched; the returned flag
                    // decides what happens next.
                    var aesteticPlateOk = await LoadMeshAsync(eDentalObject.Vestibular_UMesh, aesteticPlateFile);

                    if (aesteticPlateOk) {
                        SetStatus(false, eDentalObject.Vestibular_UMesh);
                    }

                    // A missing plate counts as a jaw failure: jaws true and plate false give
                    // jawsOk false, which sends control into the all-in-one search below.
                    jawsOk &= aesteticPlateOk;
                }

                if (!jawsOk) {
                    // query scan files for all-in-one files
                    LTSFile? allInOneFile = null;

                    foreach (var ext in SupportedExtensions) {
                        allInOneFile ??= FindFile($"allinone{ext}", files);
                    }

                    allInOneMeshOk = await LoadMeshAsync(eDentalObject.AllInOne_UMesh, allInOneFile);

                    if (allInOneMeshOk) {
                        SetStatus(false, eDentalObject.AllInOne_UMesh);
                    }
                }
            }
        }
        catch (Exception e) {
            // Exceptions are logged and swallowed, so the result reflects only the flags set
            // before the throw.
            RunningLog.Instance.WriteLine("{0}.{1} *** Exception:\r\n{2}", nameof(LoadJawsAndVestibularViewModel),
                nameof(AutoLoadAsync), e);
        }

        // Success if either the jaws-and-plate set or the all-in-one loaded.
        return jawsOk || allInOneMeshOk;
    }


    public override async Task<bool> LoadMeshAsync(eDentalObject o, LTSFile? file) {
        // Required when this method is not called from LoadRestorationJawsAndVestibularViewModel::ExecuteCoreAsync
        Aligned.Set(false);

        var target = App.Current.D3DMain;

        // The slot is emptied before loading, so a failed load leaves it empty rather than holding
        // the old mesh.
        await target.SafeDestroyObjectAsync(o);

        // On failure no meshes are unloaded, nothing is realigned and no history entry is added.
        if (!await base.LoadMeshAsync(o, file)) {
            return false;
        }

        // Loading one kind of scan removes the other kind, keeping the all-in-one and the separate
        // jaws from being shown together.
        await UnloadExcessMeshesAsync(o);

        await AlignAsync();

        await HistoryManager.AddHistoryItemAsync(this,
            "LoadBaltic_History_Message".FormatResourceStringWithValues(null, new[] { o.DisplayName() }));

        return true;
    }


    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e) {
        var allInOne = AllInOne.Value;

        // The AllInOne flag picks which set survives: when it is true the jaws and vestibular are
        // destroyed, otherwise the all-in-one is.
        await UnloadExcessMeshesAsync(allInOne ? eDentalObject.AllInOne_UMesh : eDentalObject.Vestibular_UMesh);

        var upper = UpperJaw.Value;
        var lower = LowerJaw.Value;
        var vestibular = Vestibular.Value;
        var facial = Facial.Value;

        // Required to properly recover state when resuming the workflow from the History Mode
        SetInProgress(eDentalObject.AllInOne_UMesh, false, allInOne ? EState.Success : EState.Error);
        SetInProgress(eDentalObject.Upper_Jaw_UMesh, false, upper ? EState.Success : EState.Error);
        SetInProgress(eDentalObject.Lower_Jaw_UMesh, false, lower ? EState.Success : EState.Error);
        SetInProgress(eDentalObject.Vestibular_UMesh, false, vestibular ? EState.Success : EState.Error);
        SetInProgress(eDentalObject.FacialScan_UTexMesh, false, facial ? EState.Success : EState.Error);

        // Only objects whose flag is set are fetched back, in a fixed order.
        var target = App.Current.D3DMain;

        if (allInOne) {
            await target.FetchObjectAsync(eDentalObject.AllInOne_UMesh);
        }

        if (upper) {
            await target.FetchObjectAsync(eDentalObject.Upper_Jaw_UMesh);
        }

        if (lower) {
            await target.FetchObjectAsync(eDentalObject.Lower_Jaw_UMesh);
        }

        if (vestibular) {
            await target.FetchObjectAsync(eDentalObject.Vestibular_UMesh);
        }

        if (facial) {
            await target.FetchObjectAsync(eDentalObject.FacialScan_UTexMesh);
        }

        // Called once, after all the fetches rather than after each one.
        target.CallOnGeometryUpdate();

        await AlignAsync();
    }
    
    
    protected override async Task<bool> ExecuteCoreAsync() {
        var dm = DataManager.Instance;

        // Written before the base runs, so both flags are stored even when the base returns false.
        dm.FunctionalImpression = IsFunctionalImpression.Value;
        dm.AllInOneScan = AllInOne.Value;

        var status = await base.ExecuteCoreAsync();

        if (status && ShortenedMode.Value) {
            // An upper jaw loaded without a lower one marks the lower jaw as antagonist; the same
            // holds mirrored below.
            if (UpperJaw.Value && (!LowerJaw.Value)) {
                dm.SetConditionField("antagonistlowerjaw", true);
            }
            else {
                // A value that is already true is left untouched, so a true set on an earlier run
                // stays true even when both jaws are now loaded.
                if (!dm.GetConditionValue("antagonistlowerjaw")) {
                    dm.SetConditionField("antagonistlowerjaw", false);
                }
            }

            if (!UpperJaw.Value && LowerJaw.Value) {
                dm.SetConditionField("antagonistupperjaw", true);
            }
            else {
                if (!dm.GetConditionValue("antagonistupperjaw")) {
                    dm.SetConditionField("antagonistupperjaw", false);
                }
            }
        }

        // Runs whatever the status, so the combined hash is refreshed on every execution.
        await ComputeAndSetCombinedHash();

        return status;
    }


    /// <summary>
    /// Hashes the loaded scan files together (the SHA-1 of each, in slot order) and stores the
    /// result as the combined hash; a scan not loaded or not in the project folder adds nothing.
    /// </summary>
    private static async Task ComputeAndSetCombinedHash() {
        var dm = DataManager.Instance;
        var hashes = new List<string>();
        // The slot order is fixed, so the same files always yield the same combined hash.
        foreach (var key in new[] { EDataManagerDataType.ScanFile_UpperJaw, EDataManagerDataType.ScanFile_LowerJaw,
                     EDataManagerDataType.ScanFile_Vestibular, EDataManagerDataType.ScanFile_AllInOne, EDataManagerDataType.ScanFile_Facial }) {
            var name = dm.ContainsKey(key) ? dm.GetData(key) : null;
            var folder = DataStorage.ProjectFolder.Value;
            // A missing name or an unset project folder skips the slot without a lookup.
            var file = string.IsNullOrEmpty(name) || folder == null ? null : await folder.TryGetFileAsync(name);
            if (file != null) {
                hashes.Add(await file.HashFileSha1Async());
            }
        }

        // The per-file hashes are joined with ";" and hashed again; with hashes h1 and h2 the
        // stored value is the hex SHA-1 of "h1;h2".
        dm.AddData(EDataManagerDataType.CombinedHash,
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(string.Join(";", hashes)))));
    }


    /// <summary>
    /// Any object other than the four listed here, such as the facial scan, changes nothing.
    /// </summary>
    private static async Task UnloadExcessMeshesAsync(eDentalObject dentalObject) {
        // When loading the all-in-one the jaws and vestibular must be destroyed and vice-versa
        switch (dentalObject) {
            case eDentalObject.AllInOne_UMesh:
                await App.Current.D3DMain.SafeDestroyObjectAsync(eDentalObject.Upper_Jaw_UMesh);
                await App.Current.D3DMain.SafeDestroyObjectAsync(eDentalObject.Lower_Jaw_UMesh);
                await App.Current.D3DMain.SafeDestroyObjectAsync(eDentalObject.Vestibular_UMesh);
                DataManager.Instance.AllInOneScan = true;
                break;

            case eDentalObject.Upper_Jaw_UMesh:
            case eDentalObject.Lower_Jaw_UMesh:
            case eDentalObject.Vestibular_UMesh:
                await App.Current.D3DMain.SafeDestroyObjectAsync(eDentalObject.AllInOne_UMesh);
                DataManager.Instance.AllInOneScan = false;
                break;
        }
    }
}
