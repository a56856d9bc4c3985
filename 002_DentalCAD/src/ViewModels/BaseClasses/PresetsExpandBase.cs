/*
 * Generic base view model for a panel that manages named presets. It keeps the selected preset in
 * sync with an index and offers commands to lock the selection under a new name or to delete it.
 * When a setting changes on an editable or protected preset, it also saves the change as a preset.
 * `Presets`, `UsedPresets` and `Manager` are read in the base constructor, so overrides run before
 * the derived constructor body and can't rely on state it sets. Lock, delete and apply steps all
 * await the same `_cs` lock, so only one of them runs at a time.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Managing;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Dental.Utils.BusyMessage;
using static Dental.Utils.Extensions;

namespace Dental.CAD.ViewModels.BaseClasses;

public abstract class PresetsExpandBase<T, TItem> : SizeableVMBase, IExpandVM where T : class, IManagedData where TItem : Contexted<T, PresetsExpandBase<T, TItem>>
{
    /// <summary>
    /// Receives the status text after a preset is modified or created in `OnChangeAsync`.
    /// </summary>
    private readonly PSSupportsVM _root;

    public abstract ObservableCollection<T> Presets { get; }

    public abstract ObservableCollection<T> UsedPresets { get; }

    /// <summary>
    /// Maps `PresetIndex` onto `Presets`; every command reads and changes the selection through it.
    /// </summary>
    public readonly IndexCollectionHelperC<T> PresetsHelper;

    public readonly AsyncUIPropertyS<int> PresetIndex;

    public abstract DataManager<T> Manager { get; }

    /// <summary>
    /// Set to true for the duration of a lock or delete and reset in a finally block, including
    /// when the user cancels.
    /// </summary>
    protected readonly Property<bool> _inPresetting;

    /// <summary>
    /// Serializes locking, deleting and applying so that two of them never patch the manager at
    /// once.
    /// </summary>
    private readonly AsyncLock _cs;

    protected abstract Task OnPresetIndexChangedAsync();

    public abstract string GetResourceNameSpace();

    /// <summary>
    /// Must return the locked copy of `o` under `name`; `LockImplAsync` then patches it over `o` in
    /// the manager.
    /// </summary>
    protected abstract T Lock(T o, string name);

    /// <summary>
    /// Name of the preset a deleted preset falls back to; `DeleteImplAsync` looks it up with
    /// `Manager.Get`.
    /// </summary>
    protected abstract string GetDefaultName(T o);

    protected abstract Task OnLockingAsync(T o);

    protected abstract Task OnDeletingAsync(T o);

    protected abstract TItem GenItem(T data, PresetsExpandBase<T, TItem> context);

    protected abstract Task HoldOffAsync();

    /// <summary>
    /// Produces the preset that holds the current settings under `newName` and patches it in for
    /// `oldPreset`.
    /// </summary>
    protected abstract Task<T> GenAndPatchAsync(string newName, T oldPreset);

    protected abstract bool SPOnly { get; }

    protected abstract bool COnly { get; }

    public abstract Task InitializeAsync();

    public abstract Task OnHidingAsync();

    public abstract Task OnShowingAsync();

    public abstract Task RestoreStateAsync(RestoreToolStateMessage e);

    public abstract void CollectOptionalParameters(Dictionary<string, object> parameters);

    public abstract Task<bool> ExecuteAsync();

    public abstract Task UndoExecuteAsync();

    public abstract void SaveSettings();

    public abstract Task OnReactivatingAfterSettingsAsync();

    public abstract ISyncPropertyByType<bool> Active { get; }

    public abstract AsyncUIPropertyS<bool> Focused { get; }

    public abstract string ExpandType { get; }

    public abstract EAppMode? License { get; }

    public abstract string ExpandIcon { get; }

    public IRelayCommand LockCmd { get; }

    public IRelayCommand DeleteCmd { get; }

    public IRelayCommand FromEditingCmd { get; }

    public readonly Contexter<T, PresetsExpandBase<T, TItem>, TItem> DeletablePresets;

    public readonly UIPropertyS<bool> ShowDeletablePresets;

    protected PresetsExpandBase(PSSupportsVM root)
    {
        _inPresetting = new Property<bool>();
        _cs = new AsyncLock();
        _root = root;
        // The index property's change callback forwards to `OnPresetIndexChangedAsync`, so derived
        // classes react to every selection change.
        PresetIndex = new AsyncUIPropertyS<int>(UID("PresetIndex"), Presets.GetCA(OnPresetIndexChangedCallbackAsync, false));
        PresetsHelper = new IndexCollectionHelperC<T>(Presets, PresetIndex);
        Property<bool> selectedLocked = new Property<bool>(AutoCompute.Get<bool, T>(PresetsHelper.Selected.Value, (T pr) => pr?.Locked ?? false));
        Property<bool> selectedBuiltIn = new Property<bool>(AutoCompute.Get<bool, T>(PresetsHelper.Selected.Value, (T pr) => pr?.BuiltIn ?? false));
        // Locking is enabled only when the selected preset is neither locked nor built-in;
        // deleting only requires that it is not built-in.
        LockCmd = new AsyncRelayCommand(RCCA("LockCmd"), new AsyncRelayCommand.CA(true, new Property<bool>(AutoCompute.Get<bool, bool, bool>(selectedLocked, selectedBuiltIn, (bool locked, bool builtIn) => !locked && !builtIn))), LockImplAsync);
        DeleteCmd = new AsyncRelayCommand(RCCA("DeleteCmd"), new AsyncRelayCommand.CA(true, new Property<bool>(AutoCompute.Get<bool, bool>(selectedBuiltIn, (bool builtIn) => !builtIn))), DeleteImplAsync);
        FromEditingCmd = new AsyncRelayCommand(RCCA("FromEditingCmd"), null, () => App.Current.MainViewModel.FocusToTabAsync(0));
        ObservableCollectionAdapter<T> root2 = new ObservableCollectionAdapter<T>(this, UsedPresets);
        ObservableCollectionAdapter<T> dependent = new ObservableCollectionAdapter<T>(this, Manager.Entities);
        // Deletable presets are the manager's entities that are missing from `UsedPresets` and are
        // not built-in, e.g. entities [A, B, C(built-in)] with used [A] give [B].
        LogicObservableCollection<T> ccw = new LogicObservableCollection<T>(this, root2, dependent, (List<T> lA, List<T> lB) => lB.Where((T p) => -1 == lA.IndexOf(p) && !p.BuiltIn).ToList());
        DeletablePresets = new Contexter<T, PresetsExpandBase<T, TItem>, TItem>(ccw.Result.UI, this, GenItem);
        CollectionWatcher<TItem> deletablePresetsWatcher = new CollectionWatcher<TItem>(DeletablePresets.Result);
        // The panel for deletable presets shows only while that list has items.
        ShowDeletablePresets = new UIPropertyS<bool>(UID("ShowDeletablePresets"), UIAutoCompute.Get<bool>(deletablePresetsWatcher.ContainsItems));
    }

    private async Task LockImplAsync()
    {
        // Nothing happens when no preset is selected.
        T o = PresetsHelper.GetValue();

        if (o is not null)
        {
            DataManager<T> manager = Manager;

            using IDisposable _ = await _cs.LockAsync();
            using RegionByResource __ = new(GetResourceNameSpace() + "Locking");

            try
            {
                _inPresetting.Set(true, false, true, true);

                string newName = o.Name;

                try
                {
                    // Strips an earlier "modified preset of" wrapper from the name before
                    // proposing it. The template is escaped and its `{0}` slot becomes a capture
                    // group. For a template like "Modified {0}", the name "Modified Alpha" becomes
                    // "Alpha". Any failure here is swallowed and the name stays as it was.
                    string samplePre = Resources.GetString("Expand_ModifiedPresetOf");
                    samplePre = Regex.Escape(samplePre);
                    samplePre = samplePre.Replace(@"\{0}", "(.*)");
                    Regex regex = new(samplePre);

                    if (regex.IsMatch(newName))
                    {
                        newName = regex.Match(newName).Groups[1].Value;
                    }
                }
                catch
                {
                }

                // Repeats until the user enters a unique name. Each pass turns the current text
                // into a unique suggestion and shows it for editing. An empty or null answer
                // cancels the whole lock, and the finally block still clears `_inPresetting`.
                for (;;)
                {
                    newName = await manager.GenerateUniqueNameAsync(newName, o);

                    newName = await new DialogID(0, "E:\\DraraLix\\ReleaseBuilds\\CAD\\CAM\\raltaren\\_work\\2\\s\\Dental.CAD\\ViewModels\\BaseClasses\\PresetsExpandBase.cs", "LockImplAsync").AcceleratedTextInputAsync(Resources.GetString(GetResourceNameSpace() + "LockPresetTitle"), Resources.GetString(GetResourceNameSpace() + "LockPreset"), Resources.GetString("Cancel"), Resources.GetString(GetResourceNameSpace() + "PresetName"), 60, newName, false);

                    if (string.IsNullOrEmpty(newName))
                    {
                        return;
                    }

                    if (await manager.IsUniqueAsync(newName, o))
                    {
                        break;
                    }
                }

                // The new preset replaces the old one in the manager and is saved at once. It is
                // then reselected by its name, so the index follows it to its new position.
                T newPreset = Lock(o, newName);

                await manager.PatchAsync(o, newPreset);

                await manager.SaveAsync(false);

                await OnLockingAsync(newPreset);

                await PresetsHelper.SelectAsync(pr => string.Equals(pr.Name, newName), false, true, true);
            }
            finally
            {
                _inPresetting.Set(false, false, true, true);
            }
        }
    }

    private async Task DeleteImplAsync()
    {
        T o = PresetsHelper.GetValue();

        if (o is not null)
        {
            // Deletion goes ahead only after the user confirms with Yes.
            var question = await MessageBox.ShowOkCancelWithTitleAsync(Resources.GetString(GetResourceNameSpace() + "DeletePresetQuestion", o.Name), ContentDialogButton.Primary, new DialogID(2, "E:\\DraraLix\\ReleaseBuilds\\CAD\\CAM\\raltaren\\_work\\2\\s\\Dental.CAD\\ViewModels\\BaseClasses\\PresetsExpandBase.cs", "DeleteImplAsync"));
            if (question != EDialogResult.Yes)
            {
                return;
            }

            DataManager<T> manager = Manager;

            using IDisposable _ = await _cs.LockAsync();
            using RegionByResource __ = new(GetResourceNameSpace() + "Deleting");

            try
            {
                _inPresetting.Set(true, false, true, true);

                string defaultName = GetDefaultName(o);

                // The deleted preset is replaced in the manager by the default preset named by
                // `GetDefaultName`.
                T select = manager.Get(defaultName);

                await manager.PatchAsync(o, select);

                // Only locked presets trigger a save here; for other presets the patch is not
                // followed by a save.
                if (o.Locked)
                {
                    await manager.SaveAsync(false);
                }

                await OnDeletingAsync(o);

                // After the derived hook runs, the default preset is selected, and `HoldOffAsync`
                // is awaited last.
                await PresetsHelper.SelectAsync(pr => string.Equals(pr.Name, defaultName), false, true, true);

                await HoldOffAsync();
            }
            finally
            {
                _inPresetting.Set(false, false, true, true);
            }
        }
    }

    private async Task OnPresetIndexChangedCallbackAsync(bool _, AsyncUIPropertyBase<int> __)
    {
        await OnPresetIndexChangedAsync();
    }

    /// <summary>
    /// Saves a settings change as a preset. It runs only when no history restore is in progress,
    /// the panel is focused and `prop` is false. `prop` stays true while the work runs, so changes
    /// that the patching itself triggers are skipped.
    /// </summary>
    protected async Task OnChangeAsync(Property<bool> prop)
    {
        if (!HistoryManager.Instance.IsRestoring && Focused.Value && !prop.Value)
        {
            T o = PresetsHelper.GetValue();
            if (o != null)
            {
                using (await _cs.LockAsync())
                using (new RegionByResource(GetResourceNameSpace() + "Applying"))
                {
                    prop.Set(true, false, true, true);
                    try
                    {
                        string newName = o.Name;
                        // Locked and built-in presets are never overwritten. Their change is
                        // stored under a unique "modified preset of" name, while an unlocked
                        // preset keeps its own name.
                        if (o.Locked || o.BuiltIn)
                        {
                            newName = Resources.GetString("Expand_ModifiedPresetOf", newName);
                            newName = await Manager.GenerateUniqueNameAsync(newName);
                        }

                        T newPreset = await GenAndPatchAsync(newName, o);
                        // Reports "ModifiedPreset" when the name stayed the same and
                        // "CreatedPreset" when a new name was produced, with the new preset's
                        // display name filled in.
                        await _root.ExternalCallbackAsync((GetResourceNameSpace() + (string.Equals(o.Name, newPreset.Name) ? "ModifiedPreset" : "CreatedPreset")).FormatResourceStringWithValues(null, new string[] { newPreset.DisplayName.Value }), SPOnly, COnly);
                        // Selects the preset under the name that was actually used, which is the
                        // new name for a locked or built-in source.
                        await PresetsHelper.SelectAsync(pr => string.Equals(pr.Name, newName), false, true, true);
                    }
                    finally
                    {
                        prop.Set(false, false, true, true);
                    }
                }
            }
        }
    }
}
