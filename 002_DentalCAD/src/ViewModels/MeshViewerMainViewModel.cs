/*
 * Main view model of the mesh viewer. It fills Objects, an observable list of InteractableObject
 * wrappers, from the 3D display list, and runs a color picker for one object at a time. While
 * visible, it adds a wrapper for each updated renderer whose object passes the ACTIVE_OBJECTS flag
 * test. At initialization it loads a start file handed to the app: a single mesh, or the files
 * listed in a .zvw file. OpenColorSettingsForAsync binds an object and shows the sidebar.
 * PickerColor changes then preview live, and the OK or Cancel command unbinds the object and keeps
 * or undoes the style patch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Windows.UI;

namespace Dental.CAD.ViewModels
{
    public class MeshViewerMainViewModel : MeshEditorImportViewModel
    {
        /// <summary>
        /// The object whose color is being edited, or null when no picker session is bound. OK and
        /// Cancel take it with Interlocked.Exchange, so only one of them acts on a given binding.
        /// </summary>
        private InteractableObject _boundTo;

        public readonly ObservableCollection<InteractableObject> Objects = new();
        public readonly UIPropertyS<bool> ShowPickerSidebar;
        public readonly AsyncUIPropertyS<Color> PickerColor;

        /// <summary>
        /// Exists only while the sidebar is shown and is disposed when the sidebar is hidden.
        /// </summary>
        private D3DApp.LimitInteractionRegion _lockDuringColorPicking;

        public MeshViewerMainViewModel()
            : this(CtorArgs.Default)
        {
        }

        public MeshViewerMainViewModel(CtorArgs args)
            : base(args)
        {
            OKString = Resources.GetString("OK");
            CancelString = Resources.GetString("Cancel");
            ColorPicker_OK_Cmd = new AsyncRelayCommand(RCCA(nameof(ColorPicker_OK_Cmd)), null,
                                                                                                    () =>
                                                                                                        {
                                                                                                            // Hiding the sidebar first makes PickerColor's
                                                                                                            // callback return early, so no further live previews
                                                                                                            // reach the renderer.
                                                                                                            ShowPickerSidebar.Set(false);
                                                                                                            var vm = Interlocked.Exchange(ref _boundTo, null);
                                                                                                            if (vm == null)
                                                                                                                return Task.CompletedTask;

                                                                                                            // The final color is kept both as the object's
                                                                                                            // override and as the renderer's style patch.
                                                                                                            vm.OverriddenColor.Set(PickerColor.Value);
                                                                                                            return vm.Renderer.PatchStyleAsync(PickerColor.Value);
                                                                                                        });
            ColorPicker_Cancel_Cmd = new AsyncRelayCommand(RCCA(nameof(ColorPicker_Cancel_Cmd)), null,
                                                                                                        async () =>
                                                                                                            {
                                                                                                                // Cancel also hides the sidebar before taking the
                                                                                                                // binding, with the same early-return effect on
                                                                                                                // PickerColor.
                                                                                                                ShowPickerSidebar.Set(false);
                                                                                                                var vm = Interlocked.Exchange(ref _boundTo, null);
                                                                                                                if (vm == null)
                                                                                                                    return;

                                                                                                                // The patch is undone before OverriddenColor is
                                                                                                                // reset, so GetMeshColor runs after the renderer is
                                                                                                                // back to its earlier style.
                                                                                                                await vm.Renderer.UndoPatchStyleAsync();
                                                                                                                vm.OverriddenColor.Set(vm.GetMeshColor());
                                                                                                            });
            RemovalAllMeshes_Cmd = new RelayCommand(RCCA(nameof(RemovalAllMeshes_Cmd)), null,
                                                                                        async () =>
                                                                                            {
                                                                                                // Loops over a copy of Objects, so changes to the
                                                                                                // collection during the awaited deletions cannot
                                                                                                // break the iteration. Files are deleted one after
                                                                                                // another.
                                                                                                var items = Objects.ToArray();
                                                                                                foreach(var i in items)
                                                                                                {
                                                                                                    await DeleteFileOfAsync(i.Renderer.CurrentDentalObject);
                                                                                                }
                                                                                            });

            PickerColor = new AsyncUIPropertyS<Color>(UID(nameof(PickerColor)),new AsyncUIPropertyCA<Color>(
                                                                async (enforce, self) =>
                                                                {
                                                                    // Previews only run while the sidebar is shown and
                                                                    // an object is bound. Otherwise a color change
                                                                    // touches no renderer.
                                                                    if (!ShowPickerSidebar.Value)
                                                                        return;

                                                                    var vm = _boundTo;
                                                                    if (vm == null)
                                                                        return;

                                                                    var color = self.Value;
                                                                    vm.OverriddenColor.Set(color);
                                                                    await vm.Renderer.PatchStyleAsync(color);
                                                                }, null, Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));
            ShowPickerSidebar = new UIPropertyS<bool>(UID(nameof(ShowPickerSidebar)), new UIPropertyCA<bool>(
                                                                        (enforce, self) =>
                                                                            {
                                                                                // Showing the sidebar creates a new interaction
                                                                                // limit, and hiding it stores null. Exchange returns
                                                                                // the previous region so it is disposed exactly
                                                                                // once, even if the value is set to true repeatedly.
                                                                                var n = self.Value ? new D3DApp.LimitInteractionRegion() : null;
                                                                                var o = Interlocked.Exchange(ref _lockDuringColorPicking, n);
                                                                                o?.Dispose();
                                                                            }));
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            var d3DApp = App.Current.D3DMain;
            // The display-list handler is attached only while the view is visible and is detached
            // when it is hidden.
            if (show)
            {
                d3DApp.DList.Updated.Event += InstanceOnStateChanged;
                return;
            }

            d3DApp.DList.Updated.Event -= InstanceOnStateChanged;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // The start file is consumed once. It is cleared after loading so a later
            // initialization does not load it again.
            if (App.Current?.StartFile != null)
            {
                var files = new List<LTSFile>();
                var sFile = App.Current.StartFile;
                // The extension is compared in lower case. .stl, .stc and .stp are loaded
                // directly, and .zvw supplies a list of files. Any other type is only logged, and
                // LoadGeometriesAsync then gets an empty list.
                var sFileExt = sFile.FileType.ToLower();

                if(sFileExt == ".stl" || sFileExt == ".stc" || sFileExt == ".stp")
                {
                    files.Add(sFile);
                } 
                else if(sFileExt == ".zvw")
                {
                    // Item1 holds the readable files and Item2 the unreadable names. Unreadable
                    // names are listed one per line in a dialog, and the readable files are still
                    // loaded.
                    var result = await ZVWHandling.CollectFilesFromXML(sFile);
                    files = result.Item1;
                    if (result.Item2.Count != 0)
                    {
                        var missing = "";
                        foreach (var el in result.Item2) missing += "\r\n" + el;
                        await MainViewModel.InformationDialogByResource("FileAccesIssue", Resources.GetString("FilesNotReadable_{0}", missing));
                    }
                } else
                {
                    RunningLog.Instance.WriteLine("Handling of "+ sFileExt +" is not yet implemented!");
                }
                await LoadGeometriesAsync(files);
                App.Current.StartFile = null;
            }
        }

        private void InstanceOnStateChanged(object sender, IReadOnlyCollection<RendererBase> handles)
        {
            // Keeps only renderers whose object passes HasFlag(ACTIVE_OBJECTS). Each wrapper takes
            // its name from the state machine's extended handle for that object.
            var items = handles.Where(o => o.CurrentDentalObject.HasFlag(eDentalObject.ACTIVE_OBJECTS))
                                           .Select(o =>
                                           {
                                               var handleEx = StateMachine.Instance.GetHandleExOf(o.CurrentDentalObject);
                                               return new InteractableObject(handleEx.FileName, o, this);
                                           })
                                           .ToArray();

            // New wrappers are appended. Existing entries are left as they are.
            Objects.UIAddRange(items);
        }

        public async Task OpenColorSettingsForAsync(InteractableObject o)
        {
            // The object is bound before PickerColor is set. If the sidebar is still hidden, the
            // callback returns early, so loading the current color does not patch the renderer.
            // Showing the sidebar afterwards acquires the interaction limit.
            _boundTo = o;
            await PickerColor.SetAsync(o.GetMeshColor());

            ShowPickerSidebar.Set(true);
        }

        #region Commands

        /// <summary>
        /// Created in the constructor. The picker commands end a binding, and the removal command
        /// deletes every listed object's file.
        /// </summary>
        public IRelayCommand ColorPicker_OK_Cmd { get; }
        public IRelayCommand ColorPicker_Cancel_Cmd { get; }
        public IRelayCommand RemovalAllMeshes_Cmd { get; }

        #endregion Commands

        #region UI-Facing Members

        public string OKString { get; }
        public string CancelString { get; }

        #endregion UI-Facing Members

        #region Overrides of InitializationViewModel

        public override bool SuppressOptionalVMs => false;

        #endregion Overrides of InitializationViewModel
    }
}
