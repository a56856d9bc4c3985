/*
 * Base for tooth-editing tool view models that, while visible, bind to the shared teeth set and
 * teethmaster. Computed properties report whether anything needs saving and expose the state of 28
 * teeth. They follow the bound instances through the type-safe chain, so they update when either
 * instance is replaced or its flags change. On show it binds the teethmaster before the teeth,
 * loads the editing modes and registers an exit check. On hide or at app exit it asks in turn
 * about the shown tooth, the teeth set and the teethmaster, and a save at one step saves the next
 * edited item without asking. SetOverrides colours render mesh slots from the tooth states.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.Popups;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using System.Collections.Immutable;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Interaction;
using System.Collections.ObjectModel;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD.ViewModels
{
    public abstract class EditableToothToolViewModelBase : ToothSchemaBase
    {
        /// <summary>
        /// True if the teeth set, any of its teeth, or the teethmaster reports an edit. A missing
        /// instance counts as not edited.
        /// </summary>
        protected readonly Property<bool> IsSavingNecessary;
        protected readonly Property<EditableTeeth> EditableTeeth = new Property<EditableTeeth>();
        protected readonly Property<EditableTeethmaster> Teethmaster = new Property<EditableTeethmaster>();
        /// <summary>
        /// One entry per tooth position, 28 in all. Each entry is null while no teeth set is bound.
        /// </summary>
        public readonly ImmutableArray<Property<bool?>> TeethState;
        /// <summary>
        /// When false, OnVisibilityChanged does only the base work: nothing is bound, saved or
        /// registered.
        /// </summary>
        protected bool TeethExtensionsEnabled = true;

        /// <summary>
        /// Filled from OnToothObjects on show and cleared on hide.
        /// </summary>
        public readonly ObservableCollection<OnToothObject> EditingModes = new ObservableCollection<OnToothObject>();

        protected EditableToothToolViewModelBase(CtorArgs args) : base(args)
        {
            IsSavingNecessary = new Property<bool>(TypeSafeChain.Get<bool>(c =>
                (EditableTeeth.ChainValue(c)?.Edited.ChainValueOrNull(c) ?? false) ||
                (EditableTeeth.ChainValue(c)?.AnyToothEdited.ChainValueOrNull(c) ?? false) ||
                (Teethmaster.ChainValue(c)?.Edited.ChainValueOrNull(c) ?? false)));


            int numTeeth = 28;
            Property<bool?>[] propTeethStates = new Property<bool?>[numTeeth];
            for (int i = 0; i < numTeeth; ++i)
            {
                // Each lambda captures its own copy of the index. Capturing i would give every
                // lambda the loop's single variable, which ends at 28.
                int localIndex = i;
                propTeethStates[localIndex] = new Property<bool?>(TypeSafeChain.Get<bool?>(c => EditableTeeth.ChainValue(c)?.TeethState[localIndex].ChainValue(c)));
            }
            var builder = ImmutableArray.CreateBuilder<Property<bool?>>(numTeeth);
            builder.AddRange(propTeethStates);
            TeethState = builder.ToImmutable();
        }

        public async override Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);
            if (TeethExtensionsEnabled)
            {
                if (show)
                {
                    // The teethmaster is bound first. GetDefaultTeeth can open the teeth through
                    // OpenTeeth, which prunes this same shared teethmaster.
                    Teethmaster.Set(await AllEditableToothToolViewModelBases.GetDefaultTeethmaster());
                    await SetTeethmasterPropertiesAsync(true);
                    EditableTeeth.Set(await AllEditableToothToolViewModelBases.GetDefaultTeeth());
                    await SetToothObjectsAsync();
                    await SetTeethPropertiesAsync(true);
                    // Registered only while shown, so unsaved edits raise save prompts when the
                    // app exits.
                    Utils.Core.AppLifetime.AddCheck(ExitCheckAsync);
                }
                else
                {
                    // Removed before saving so that the prompts for this hide run only once here.
                    Utils.Core.AppLifetime.RemoveCheck(ExitCheckAsync);
                    await SaveChangesAsync();
                    await SetTeethPropertiesAsync(false);
                    EditingModes.UIClear();
                    await SetTeethmasterPropertiesAsync(false);
                }
            }
        }

        /// <summary>
        /// Always returns true, so the save prompts never block exit.
        /// </summary>
        private async Task<bool> ExitCheckAsync()
        {
            await SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// The base hides the teethmaster whatever the value of show. A null teethmaster is left
        /// alone.
        /// </summary>
        protected virtual async Task SetTeethmasterPropertiesAsync(bool show)
        {
            if (Teethmaster.Value == null)
                return;
            await Teethmaster.Value!.SetVisibleAsync(false);
        }
        /// <summary>
        /// Hook for derived classes; the base does nothing.
        /// </summary>
        protected virtual Task SetTeethPropertiesAsync(bool show)
        {
            return Task.CompletedTask;
        }

        private async Task SaveChangesAsync()
        {
            bool overrideTeeth = false;
            bool overrideTeethmaster = false;
            EditableTeeth? teeth = EditableTeeth.Value;
            // Only the tooth currently shown is checked for an individual save.
            EditableMeshRenderer? tooth = teeth?.ShownTooth.Value;

            if (tooth != null && tooth.Edited.Value)
            {
                var dlgResult = await Utils.Popups.MessageBox.ShowYesNoAsync(Resources.GetString("Message_ToothEditor_SaveToothTitle"),
                    Resources.GetString("Message_ToothEditor_SaveTooth"), ContentDialogButton.Primary);
                if (dlgResult == Utils.Popups.EDialogResult.Yes)
                {
                    // After the tooth is saved, a mirror tooth is updated from it only when a
                    // mirror exists, its index is not -1 and it is paired.
                    await tooth.SaveAsync(false);
                    EditableMeshRenderer? toothMirror = teeth!.GetMirrorOf(tooth);
                    int iMirror = teeth.GetIndexOfMirrorOf(tooth);
                    if (toothMirror != null && -1 != iMirror && toothMirror.IsPaired.Value)
                    {
                        await toothMirror.CopyOfAsync(tooth, iMirror);
                    }
                    // A saved tooth makes the teeth set save below without a prompt.
                    overrideTeeth = true;
                }
            }
            if (teeth != null && teeth.Edited.Value)
            {
                if (overrideTeeth)
                {
                    // Which set save runs depends on the concrete view model type. Either way, the
                    // teethmaster then saves without a prompt.
                    if (this is TeethOverviewViewModel)
                    {
                        await teeth.SaveAtOverviewAsync();
                    }
                    if (this is TeethmasterAssemblerViewModel)
                    {
                        await teeth.SaveAtAssemblyAsync();
                    }
                    overrideTeethmaster = true;
                }
                else
                {
                    var dlgResult = await Utils.Popups.MessageBox.ShowYesNoAsync(Resources.GetString("Message_ToothEditor_SaveTeethTitle"),
                        Resources.GetString("Message_ToothEditor_SaveTeeth"), ContentDialogButton.Primary);
                    if (dlgResult == Utils.Popups.EDialogResult.Yes)
                    {
                        if (this is TeethOverviewViewModel)
                        {
                            await teeth.SaveAtOverviewAsync();
                        }
                        if (this is TeethmasterAssemblerViewModel)
                        {
                            await teeth.SaveAtAssemblyAsync();
                        }
                        overrideTeethmaster = true;
                    }
                }

            }
            // The teethmaster gets its own prompt only if the teeth set was not saved in this
            // call.
            var tm = Teethmaster.Value;
            if (tm != null && tm.Edited.Value)
            {
                if (overrideTeethmaster)
                {
                    await tm.SaveAsync();
                }
                else
                {
                    var dlgResult = await Utils.Popups.MessageBox.ShowYesNoAsync(Resources.GetString("Message_ToothEditor_SaveTeethmasterTitle"),
                        Resources.GetString("Message_ToothEditor_SaveTeethmaster"), ContentDialogButton.Primary);
                    if (dlgResult == Utils.Popups.EDialogResult.Yes)
                    {
                        await tm.SaveAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Diffuse components in the 0 to 1 range are scaled to bytes. For example, 0.5 times 255
        /// is 127.5, which the cast truncates to 127.
        /// </summary>
        protected void SetOverrides()
        {
            var transparent = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            var vNormal = StyleManager.Instance["Tooth:Default"].Diffuse.Vector3;
            var vMirrored = StyleManager.Instance["*:Unused"].Diffuse.Vector3;
            var colorNormal = Windows.UI.Color.FromArgb(255, (byte)(vNormal.X * 255), (byte)(vNormal.Y * 255), (byte)(vNormal.Z * 255));
            var colorMirrored = Windows.UI.Color.FromArgb(255, (byte)(vMirrored.X * 255), (byte)(vMirrored.Y * 255), (byte)(vMirrored.Z * 255));
            var normal = new SolidColorBrush(colorNormal);
            var mirrored = new SolidColorBrush(colorMirrored);
            // Mesh slots 0, 15, 16 and 31 have no tooth and get a transparent brush. Slots 1 to 7
            // map in reverse to states 6 to 0, slots 8 to 14 map to 7 to 13, slots 17 to 23 map in
            // reverse to 20 to 14, and slots 24 to 30 map to 21 to 27. For example, slot 3 uses
            // TeethState[4].
            for(int iMesh = 0; iMesh < 32; ++iMesh)
            {
                int iTeeth = iMesh switch
                {
                    1 => 6,
                    2 => 5,
                    3 => 4,
                    4 => 3,
                    5 => 2,
                    6 => 1,
                    7 => 0,
                    8 => 7,
                    9 => 8,
                    10 => 9,
                    11 => 10,
                    12 => 11,
                    13 => 12,
                    14 => 13,
                    17 => 20,
                    18 => 19,
                    19 => 18,
                    20 => 17,
                    21 => 16,
                    22 => 15,
                    23 => 14,
                    24 => 21,
                    25 => 22,
                    26 => 23,
                    27 => 24,
                    28 => 25,
                    29 => 26,
                    30 => 27,
                    _ => -1,
                };

                if (iTeeth == -1)
                {
                    LinkOverriddenBrush(iMesh, new Property<Brush>(transparent));
                }
                else
                {
                    // A null state gives the transparent brush, true the normal brush and false
                    // the mirrored brush. The brush recomputes whenever the state property
                    // changes.
                    LinkOverriddenBrush(iMesh, new Property<Brush>(AutoCompute.Get(TeethState[iTeeth],
                        (c) => (Brush)(c != null? c.Value ? normal : mirrored : transparent))));
                }
            }
        }

        /// <summary>
        /// Loads the shared OnToothObjects before copying its objects into EditingModes.
        /// </summary>
        protected virtual async Task SetToothObjectsAsync()
        {
            OnToothObjects singleton = OnToothObjects.Instance;
            await singleton.LoadAsync();
            await EditingModes.UIAddRangeAsync(singleton.ToothObjects, true);
        }
    }
}
