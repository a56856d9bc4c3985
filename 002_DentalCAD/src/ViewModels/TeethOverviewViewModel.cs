/*
 * Drives the tooth overview screen of the library editor. It shows both jaws, lists on-tooth
 * objects in a sorted legend, and opens the tooth editor when a tooth is clicked in the schema or
 * in the 3D view. Dropped or picked mesh files are matched to a jaw and tooth number, either from
 * their path and name or by asking the user. Each accepted file is copied into the project folder
 * with its side files, gets a rendered preview image, and is loaded into the editable teeth. The
 * show, hide, activation and load paths all switch the teeth's display modes through
 * SetTeethPropertiesAsync, and that method also attaches or detaches the click handler.
 */
using Dental.CAD.Logic.LibEd;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Microsoft.UI.Xaml.Media;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Text.RegularExpressions;
using Windows.UI;
using Dental.CAD.Models;

namespace Dental.CAD.ViewModels
{
    public class TeethOverviewViewModel : EditableToothToolViewModelBase, IGlobalActionVM
    {
        /// <summary>
        /// Finds the first run of digits in a file name, with any non-digits around it. For
        /// example, "tooth_23_v2.stl" gives group 1 = "23".
        /// </summary>
        private static readonly Regex Regex = new Regex(@"\D*(\d+)\D*");
        public readonly UIPropertyS<bool> CanExtractGingiva;
        public readonly UIPropertyS<bool> CanImport;
        public readonly FilteredObservableCollection<OnToothObject> SortedDynamicLegend;
        public readonly UIPropertyC<Brush> MirroredTooth;
        public readonly UIPropertyC<Brush> NormalTooth;
        public readonly UIPropertyS<bool> CanRotate;
        public readonly UIPropertyS<bool> HolesDetected;
        /// <summary>
        /// Source list for SortedDynamicLegend. OnVisibilityChanged fills it each time the view is
        /// shown.
        /// </summary>
        private readonly ObservableCollection<OnToothObject> _dynamicLegend = new ObservableCollection<OnToothObject>();

        public TeethOverviewViewModel()
            : this(CtorArgs.Default)
        {
        }

        public TeethOverviewViewModel(CtorArgs args)
            : base(args)
        {
            // Both jaws start selected, so the overview opens with upper and lower jaw visible.
            IsUpperJaw.Set(true, false, true, true);
            IsLowerJaw.Set(true, false, true, true);

            // Adds one schema entry for each of the 32 tooth positions, indexed 0 to 31 and
            // colored opaque white.
            for (uint i = 0; i < 32; ++i)
            {
                var tooth = new ToothListElement() { Color = 0xFFFFFFFF };
                tooth.Index.Set(i, false, true, true);
                ToothList.Add(tooth);
            }

            SaveCommand = new AsyncRelayCommand(RCCA(nameof(SaveCommand)), new AsyncRelayCommand.CA(true, IsSavingNecessary), SaveCmd);

            // Drag-and-drop is offered only in Preparation mode. The computed property is pushed
            // one way into SupportDragNDrop.
            var supportDragNDrop = new Property<bool>(AutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, a1 => a1 == EAppMode.Preparation));
            var supportDragNDropSetter = new PropertyOneWaySetter<bool>(supportDragNDrop, SupportDragNDrop);

            DragNDropText.Set(Resources.GetString("LibraryEditor_DND_Message"), false, true, true);
            DragNDropImageURI.Set("ms-appx:///Theme/Default/Images/Icons/DragDrop.png", false, true, true);

            // The import suggestion is shown while no editable teeth exist or while they report
            // zero loaded teeth, because a null chain result defaults to 0.
            DisplayGlobalAction = new UIPropertyS<bool>(UID(nameof(DisplayGlobalAction)), UITypeSafeChain.Get<bool>(c => (((Teeth)EditableTeeth.ChainValue(c))?.LoadedTeeth.ChainValueOrNull(c)).GetValueOrDefault() == 0));
            GlobalActionLabel = new UIPropertyC<string>(UID(nameof(GlobalActionLabel)), new UIPropertyCA<string>(null, "LibraryEditor_Label_ImportSuggestion"), false);
            GlobalActionButtonCaption = new UIPropertyC<string>(UID(nameof(GlobalActionButtonCaption)), new UIPropertyCA<string>(null, "LibraryEditor_Button_Import"), false);
            GlobalActionButtonHelp = new UIPropertyC<string>(UID(nameof(GlobalActionButtonHelp)), new UIPropertyCA<string>(null, "LibraryEditor_Tooltip_Import"), false);
            GlobalActionCmd = new AsyncRelayCommand(RCCA(nameof(GlobalActionCmd)), null, GlobalActionAsync);

            NormalTooth = new UIPropertyC<Brush>(UID(nameof(NormalTooth)), null, false);
            MirroredTooth = new UIPropertyC<Brush>(UID(nameof(MirroredTooth)), null, false);

            SetOverrides();

            // CanImport, CanExtractGingiva and CanRotate all follow the same rule: they are true
            // only while the app is in Preparation mode.
            CanImport = new UIPropertyS<bool>(UID(nameof(CanImport)), UIAutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, am => am == EAppMode.Preparation));
            ExtractGingivaCmd = new AsyncRelayCommand(RCCA(nameof(ExtractGingivaCmd)), null, ExtractGingivaImplAsync);
            CanExtractGingiva = new UIPropertyS<bool>(UID(nameof(CanExtractGingiva)), UIAutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, am => am == EAppMode.Preparation));

            // Axis 1, 2 and 3 stand for the X, Y and Z rotation commands. A delta of -1 or +1 sets
            // the direction, and both are passed unchanged to the teeth's RotateImplAsync.
            RotateOxMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOxMinusCmd)), null, () => RotateImplAsync(1, -1));
            RotateOxPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOxPlusCmd)), null, () => RotateImplAsync(1, 1));
            RotateOyMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOyMinusCmd)), null, () => RotateImplAsync(2, -1));
            RotateOyPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOyPlusCmd)), null, () => RotateImplAsync(2, 1));
            RotateOzMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOzMinusCmd)), null, () => RotateImplAsync(3, -1));
            RotateOzPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOzPlusCmd)), null, () => RotateImplAsync(3, 1));
            CanRotate = new UIPropertyS<bool>(UID(nameof(CanRotate)), UIAutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, am => am == EAppMode.Preparation));

            // The filter accepts every object, and the list is sorted when its source changes, so
            // the legend shows all of _dynamicLegend in sorted order.
            SortedDynamicLegend = new FilteredObservableCollection<OnToothObject>(new FilteredObservableCollection<OnToothObject>.CtorArgs(to => true, null, null, null, null, l => l.Sort(), null, false), this, _dynamicLegend);

            // Expert interaction is skipped only when LoadMode is true and the app is in
            // LibraryEditor mode.
            var expert = new Property<bool>(AutoCompute.Get<bool, bool, EAppMode>(LibraryEditorCore.Instance.LoadMode, Resources.AppModeProperty,
                (a, am) => a && am == EAppMode.LibraryEditor));
            var expertSetter = new PropertyOneWaySetter<bool>(expert, SkipExpertInteraction);

            // True only when editable teeth exist and report at least one tooth with holes. A null
            // chain result compares as not equal to true.
            HolesDetected = new UIPropertyS<bool>(UID(nameof(HolesDetected)), UITypeSafeChain.Get<bool>(c => ((Teeth)EditableTeeth.ChainValue(c))?.AnyToothWithHoles.ChainValue(c) == true));
        }

        /// <summary>
        /// On show, sets a top view at zoom 1, builds the tooth color brushes and refreshes the
        /// legend. On hide, closes the open teeth unless the view is activating statically. Both
        /// paths then switch the global coordinate system off and set the view constraints.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            var target = App.Current.D3DMain;
            if (show)
            {
                target.SetViewProjection(D3DApp.EViewProjection.TopView);
                target.SetZoomFactor(1.0f);
                var normalColor = StyleManager.Instance["Tooth:Default"].Diffuse.Vector3;
                var mirroredColor = StyleManager.Instance["*:Unused"].Diffuse.Vector3;
                // Style colors hold components from 0 to 1 and are scaled to bytes; for example,
                // 0.5 × 255 gives 127 after truncation. Brushes are UI objects, so they are
                // created on the UI thread.
                await AsyncTasks.RunInUIAsync(() =>
                {
                    Color n = Color.FromArgb(255, (byte)(normalColor.X * 255), (byte)(normalColor.Y * 255), (byte)(normalColor.Z * 255));
                    Color m = Color.FromArgb(255, (byte)(mirroredColor.X * 255), (byte)(mirroredColor.Y * 255), (byte)(mirroredColor.Z * 255));
                    NormalTooth.Set(new SolidColorBrush(n), false, true, true);
                    MirroredTooth.Set(new SolidColorBrush(m), false, true, true);
                });

                // The on-tooth objects are loaded before syncing, so the legend reflects the
                // current set. Artefact and PrintStudioImport objects are left out.
                var oto = VisLib.Core.OnToothObjects.Instance;
                await oto.LoadAsync();

                await _dynamicLegend.SyncCollectionAsync(oto.ToothObjects.Where(m => m.Kind != OnToothObject.EKind.Artefact && m.Kind != OnToothObject.EKind.PrintStudioImport));
            }
            else
            {
                if (!IsStaticallyActivating)
                {
                    await AllEditableToothToolViewModelBases.CloseTeethAsync();
                    await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
                }
            }
            await target.SetGlobalCSAsync(false);

            // An orthogonal view is kept while the overview is shown; when it is hidden, the view
            // may rotate but not tilt.
            target.Constraints.Set(show ? D3DApp.EConstraints.Orthogonal : D3DApp.EConstraints.NoTilt, false, true, true);
        }
        /// <summary>
        /// Closes any teeth left open by other tools before LoadAsync installs the default teeth.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await AllEditableToothToolViewModelBases.CloseTeethAsync();
            await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
            await LoadAsync();
        }
        /// <summary>
        /// The overview modes are switched off before the base activation runs. OnReactivationAsync
        /// does the reverse order and switches them on after the base call.
        /// </summary>
        public override async Task BeforeActivationAsync()
        {
            await SetTeethPropertiesAsync(false);
            await base.BeforeActivationAsync();
        }
        public override async Task OnReactivationAsync()
        {
            await base.OnReactivationAsync();
            await SetTeethPropertiesAsync(true);
        }
        public IRelayCommand SaveCommand { get; }
        /// <summary>
        /// Does nothing when no editable teeth are loaded.
        /// </summary>
        private async Task SaveCmd()
        {
            await (((Teeth)EditableTeeth.Value)?.SaveAtOverviewAsync()).AwaitIfNonNull();
        }

        /// <summary>
        /// A tooth index that is not numeric falls back to 0. The clicked tooth is selected and
        /// marked NotHandled. The editor is then opened with the tooth's Number translated into an
        /// editable-teeth index, and the selection is cleared afterwards.
        /// </summary>
        protected override async Task PointerPressedImplAsync(string selectedTooth)
        {
            if (EditableTeeth.Value == null)
                return;
            _currentToothIndex = selectedTooth.AsInt().GetValueOrDefault();
            await SelectCurrentToothAsync();
            var tooth = ToothList.At(_currentToothIndex);
            tooth.Handled.Set(ToothSchemaBase.EHandled.NotHandled, false, true, true);
            await ActivateInstanceAsync<ToothEditorViewModel>(this, Dental.VisLib.Renderer.EditableTeeth.TranslateToothIndex((int)tooth.Number.Value));
            await ClearToothSelectionAsync();
        }

        /// <summary>
        /// The current teeth, if any, are hidden first. The default teeth then replace them, and
        /// the overview modes and click handler are applied to the new instance.
        /// </summary>
        private async Task LoadAsync()
        {
            await SetTeethPropertiesAsync(false);
            await VisLib.Renderer.Teeth.GetRootLibraryFolderAsync();
            var teeth = await AllEditableToothToolViewModelBases.GetDefaultTeeth();
            EditableTeeth.Set(teeth, false, true, true);
            await SetToothObjectsAsync();
            await SetTeethPropertiesAsync(true);
        }

        public IRelayCommand ExtractGingivaCmd { get; }
        protected Task ExtractGingivaImplAsync() => (EditableTeeth.Value?.ExtractGingivaAsync()).AwaitIfNonNull();

        /// <summary>
        /// Handles a click on a tooth mesh in the 3D view. It opens the editor at the index the
        /// teeth report for that renderer, and returns at once when no teeth are loaded.
        /// </summary>
        private Task TeethSelectedByClick(EditableMeshRenderer e)
        {
            if (EditableTeeth.Value == null)
                return Task.CompletedTask;
            var idx = EditableTeeth.Value.GetIndexOf(e);
            return ActivateInstanceAsync<ToothEditorViewModel>(this, idx);
        }

        /// <summary>
        /// Assembly and edit modes are always switched off. The jaw visibility, overview mode and
        /// click handler then follow the show flag. Removing the handler on hide keeps clicks from
        /// opening the editor while the overview is inactive.
        /// </summary>
        protected override async Task SetTeethPropertiesAsync(bool show)
        {
            if (EditableTeeth.Value == null)
                return;
            await EditableTeeth.Value.SetExtAssemblyModeAsync(false);
            await EditableTeeth.Value.SetExtEditModeAsync(false);

            await EditableTeeth.Value.SetShowLJAsync(show);
            await EditableTeeth.Value.SetShowUJAsync(show);

            if (show)
            {
                await EditableTeeth.Value.SetExtOverviewModeAsync(true);
                EditableTeeth.Value.SelectedByClick.Add(TeethSelectedByClick);
            }
            else
            {
                await EditableTeeth.Value.SetExtOverviewModeAsync(false);
                EditableTeeth.Value.SelectedByClick.Remove(TeethSelectedByClick);
            }
        }
        /// <summary>
        /// Each file whose extension is supported goes through the same steps. Its jaw and tooth
        /// number are resolved, and existing files prompt before being overwritten. It is then
        /// copied with its .tfm and .xml side files, gets a preview image, and is loaded. A file is
        /// skipped whenever a dialog is dismissed or no project folder exists. The teeth are saved
        /// once at the end, and only if at least one file got past the overwrite check.
        /// </summary>
        public override async Task DragNDropAsync(List<LTSFile> files)
        {
            var editableTeeth = EditableTeeth.Value;
            if (editableTeeth == null)
                return;
            var target = App.Current.D3DMain;
            var types = GeometryManager.EnumSupportedExtensions().ToArray();
            bool nonEmptyDrop = false;
            foreach (var file in files)
            {
                // The double negation means "some supported extension matches the end of the
                // path", compared case-insensitively.
                if (!types.All(f => !file.Path.EndsWith(f, StringComparison.OrdinalIgnoreCase)))
                {
                    DetermineToothPosition(file, out bool upper, out bool lower, out int? tnum, out int? tside);
                    // When the path suggests both jaws or neither, the user chooses. Afterwards
                    // exactly one of upper and lower is true.
                    if (upper == lower)
                    {
                        string jaw_upper = Resources.GetString("Jaw_Upper");
                        string jaw_lower = Resources.GetString("Jaw_Lower");
                        string res = await MessageBox.ShowOptionsAsync(
                            Resources.GetString("LibraryEditor_LowerOrUpper_Title"),
                            Resources.GetString("LibraryEditor_LowerOrUpper", file.Path),
                            new List<string>() { jaw_upper, jaw_lower }, new DialogID(1));
                        if (string.IsNullOrWhiteSpace(res))
                            continue;
                        upper = string.Equals(res, jaw_upper, StringComparison.Ordinal);
                        lower = !upper;
                    }

                    // With no tooth number in the name, the user picks from seven numbers. For the
                    // upper jaw these are "11" to "17", for the lower jaw "31" to "37". The choice
                    // is mapped back to 1 to 7.
                    if (!tnum.HasValue)
                    {
                        int quadrantBase = 0;
                        if (upper)
                            quadrantBase += 10;
                        if (lower)
                            quadrantBase += 30;
                        var t1 = (quadrantBase + 1).ToString();
                        var t2 = (quadrantBase + 2).ToString();
                        var t3 = (quadrantBase + 3).ToString();
                        var t4 = (quadrantBase + 4).ToString();
                        var t5 = (quadrantBase + 5).ToString();
                        var t6 = (quadrantBase + 6).ToString();
                        var t7 = (quadrantBase + 7).ToString();
                        string res = await MessageBox.ShowOptionsAsync(
                            Resources.GetString("LibraryEditor_ToothNumber_Title"),
                            Resources.GetString("LibraryEditor_ToothNumber", file.Path),
                            new List<string>() { t1, t2, t3, t4, t5, t6, t7 }, new DialogID(2));
                        if (string.IsNullOrWhiteSpace(res))
                            continue;
                        if (string.Equals(res, t1))
                            tnum = 1;
                        else if (string.Equals(res, t2))
                            tnum = 2;
                        else if (string.Equals(res, t3))
                            tnum = 3;
                        else if (string.Equals(res, t4))
                            tnum = 4;
                        else if (string.Equals(res, t5))
                            tnum = 5;
                        else if (string.Equals(res, t6))
                            tnum = 6;
                        else
                            tnum = 7;
                    }

                    var main = DataStorage.ProjectFolder.Value;
                    if (main == null)
                        continue;

                    // Files go into an UpperJaw or LowerJaw subfolder of the project folder, which
                    // is created if missing.
                    if (upper)
                        main = await DataStorage.CreateOrOpenExistingFolder(main, "UpperJaw");

                    if (lower)
                        main = await DataStorage.CreateOrOpenExistingFolder(main, "LowerJaw");

                    // With a known side, the stored name is the full tooth number, for example
                    // side 2 and tooth 3 gives "23.stl". Without a side it is just the tooth
                    // number, for example "3.stl".
                    var name = $"{tnum.Value}{file.Extension}";
                    if (tside.HasValue)
                        name = $"{tnum.Value + (10 * tside.Value)}{file.Extension}";
                    var found = await main.TryGetFileAsync(name);
                    if (found != null)
                    {
                        // This rebuilds the full number for the overwrite prompt only. Without a
                        // side it adds 10 for upper or 30 for lower, so tooth 3 in the lower jaw
                        // is shown as 33.
                        int toothNumber = tnum.Value;
                        if (tside.HasValue)
                            toothNumber += (10 * tside.Value);
                        else
                        {
                            if (upper)
                                toothNumber += 10;
                            if (lower)
                                toothNumber += 30;
                        }
                        var res = await MessageBox.ShowYesNoAsync(
                            Resources.GetString("LibraryEditor_OverwriteTooth_Title"),
                            Resources.GetString("LibraryEditor_OverwriteTooth", toothNumber),
                            ContentDialogButton.Primary);
                        if (res != EDialogResult.Primary)
                            continue;
                    }
                    nonEmptyDrop = true;

                    var copied = await file.CopyAsync(main, name, NameCollisionOption.ReplaceExisting);

                    // Side files are looked up next to the source by its base name and copied
                    // under the stored tooth name. If one is absent, any existing target of that
                    // name is deleted, so an old side file is not left paired with the new mesh.
                    var tms = await file.GetParentAsync();
                    name = $"{tnum.Value}.tfm";
                    if (tside.HasValue)
                        name = $"{tnum.Value + (10 * tside.Value)}.tfm";
                    var m = await tms.TryGetFileAsync($"{Legacy.GetFileNameWithoutExtension(file.Name)}.tfm");
                    if (m != null)
                        await m.CopyAsync(main, name, NameCollisionOption.ReplaceExisting);
                    else
                        await main.DeleteFileAsync(name, StorageDeleteOption.PermanentDelete);

                    name = $"{tnum.Value}.xml";
                    if (tside.HasValue)
                        name = $"{tnum.Value + (10 * tside.Value)}.xml";
                    var m2 = await tms.TryGetFileAsync($"{Legacy.GetFileNameWithoutExtension(file.Name)}.xml");
                    if (m2 != null)
                        await m2.CopyAsync(main, name, NameCollisionOption.ReplaceExisting);
                    else
                        await main.DeleteFileAsync(name, StorageDeleteOption.PermanentDelete);

                    //then generate the preview
                    var previewName = $"{tnum.Value}.png";
                    if (tside.HasValue)
                        previewName = $"{tnum.Value + (10 * tside.Value)}.png";

                    // The mesh is compressed with a limit of 0.01 and written back over the copy.
                    // It is then read again into a renderer for the preview, and the geometry is
                    // written once more.
                    var geo = await target.GeometryManager.GetGeometryAsync(copied.Path, null);
                    geo = await geo.LimitCompressAsync(0.01f);
                    await target.GeometryManager.Write(copied.Path, geo);

                    geo = await target.GeometryManager.GetGeometryAsync(copied.Path, null);
                    CorelessMeshRenderer mr = geo == null ? null : await geo.ReadAsync(target, () => new CorelessMeshRenderer(target));

                    await target.GeometryManager.Write(copied.Path, geo);

                    if (mr != null)
                    {
                        mr.CurrentToolObject = Utils.eToolObject.Tooth;
                        // Before the screenshot, the renderer is tagged as a tooth and given its
                        // 2D normalization matrix.
                        mr.World = mr.GetNormalizationMatrix2D();
                    }

                    // The preview camera scales by 3 and rotates a quarter turn about Y and then
                    // about Z. The capture is 200×200, and only this renderer is drawn, with
                    // styling applied automatically.
                    var world = Matrix4x4.CreateScale(3) * Matrix4x4.CreateRotationY(-MathF.PI / 2) * Matrix4x4.CreateRotationZ(-MathF.PI / 2);
                    var s = new D3DApplicationBase.ScreenshotSettings()
                    {
                        Width = 200,
                        Height = 200,
                        View = world,
                        AdjustView = true,
                    };
                    s.OnlyRenderers.Add(mr);
                    s.AutoStyleRenderers = true;
                    bool result;
                    try
                    {
                        result = await target.CaptureScreenshotsAsync(new[] { s });
                    }
                    catch
                    {
                        result = false;
                    }

                    // A failed or throwing capture still produces a file under the preview name: a
                    // 1×1 image made from a four-byte buffer.
                    if (result)
                    {
                        var img = target.ConsumeLastCapturedImage();
                        await ImageFormats.Instance.WriteBGRAImageAsync(img, main, previewName);
                    }
                    else
                    {
                        var byte4 = new byte[4];
                        var image = new SoftwareImage4(byte4, 1, 1);
                        await ImageFormats.Instance.WriteBGRAImageAsync(image, main, previewName);
                    }

                    // A numbered side loads into that quadrant only. Otherwise the same mesh is
                    // loaded into both quadrants of the chosen jaw, 1 and 2 for upper or 3 and 4
                    // for lower.
                    if (tside.HasValue)
                    {
                        await editableTeeth.LoadToothAsync(tside.Value, tnum.Value, copied);
                    }
                    else
                    {
                        if (upper)
                        {
                            await editableTeeth.LoadToothAsync(1, tnum.Value, copied);
                            await editableTeeth.LoadToothAsync(2, tnum.Value, copied);
                        }
                        if (lower)
                        {
                            await editableTeeth.LoadToothAsync(3, tnum.Value, copied);
                            await editableTeeth.LoadToothAsync(4, tnum.Value, copied);
                        }
                    }
                }
            }

            if (nonEmptyDrop)
                await editableTeeth.SaveAtOverviewAsync();
        }
        /// <summary>
        /// Jaw flags come from case-insensitive substring tests on the full path. The tooth number
        /// comes from the first digit run in the file name. Numbers from 11 to 19, 21 to 29, 31 to
        /// 39 and 41 to 49 set the side (1 to 4), reduce the number to 1 to 9, and override the jaw
        /// flags. For example, "41.stl" gives side 4, tooth 1, lower jaw. Other numbers, such as 5
        /// or 20, are kept as they are with no side.
        /// </summary>
        public static void DetermineToothPosition(LTSFile file, out bool upper, out bool lower, out int? tnum, out int? tside)
        {
            upper = file.Path.Contains("upper", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("ber", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("ok", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("uj", StringComparison.OrdinalIgnoreCase);
            lower = file.Path.Contains("lower", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("nter", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("uk", StringComparison.OrdinalIgnoreCase) ||
                file.Path.Contains("lj", StringComparison.OrdinalIgnoreCase);
            tnum = null;

            var m = Regex.Match(file.Name);
            if (m.Success)
            {
                var s = m.Groups[1].Value;
                tnum = s.AsInt();
            }

            tside = null;
            if (tnum.HasValue)
            {
                // Each branch reduces the number to 1 to 9, so at most one of the four range
                // checks below can match.
                if (tnum.Value > 10 && tnum.Value < 20)
                {
                    tside = 1;
                    tnum = tnum.Value - 10;
                    upper = true;
                    lower = false;
                }
                if (tnum.Value > 20 && tnum.Value < 30)
                {
                    tside = 2;
                    tnum = tnum.Value - 20;
                    upper = true;
                    lower = false;
                }
                if (tnum.Value > 30 && tnum.Value < 40)
                {
                    tside = 3;
                    tnum = tnum.Value - 30;
                    upper = false;
                    lower = true;
                }
                if (tnum.Value > 40 && tnum.Value < 50)
                {
                    tside = 4;
                    tnum = tnum.Value - 40;
                    upper = false;
                    lower = true;
                }
            }
        }

        public UIPropertyS<bool> DisplayGlobalAction { get; }
        public UIPropertyC<string> GlobalActionLabel { get; }
        public UIPropertyC<string> GlobalActionButtonCaption { get; }
        public UIPropertyC<string> GlobalActionButtonHelp { get; }
        public virtual string GlobalActionMenuCaption { get => string.Empty; }

        /// <summary>
        /// Lets the user pick supported geometry files, then imports them through the same path as
        /// a drag-and-drop. An empty selection returns without changes.
        /// </summary>
        public async Task GlobalActionAsync()
        {
            var files = await DataStorage.PickFilesAsync(new DialogID(), null, GeometryManager.EnumSupportedExtensions().ToArray(), PickerViewMode.List,
                PickerLocationId.ComputerFolder, "PrintStudioImportId");
            if (!files.Any())
                return;

            await DragNDropAsync(files);
        }

        public IRelayCommand GlobalActionCmd { get; }

        /// <summary>
        /// Has no effect when no editable teeth are loaded. Otherwise the axis and direction are
        /// forwarded with the final flag set to true.
        /// </summary>
        private Task RotateImplAsync(int axis, int delta)
        {
            return (EditableTeeth.Value?.RotateImplAsync(axis, delta, true)).AwaitIfNonNull();
        }

        public IRelayCommand RotateOxMinusCmd { get; }

        public IRelayCommand RotateOxPlusCmd { get; }

        public IRelayCommand RotateOyMinusCmd { get; }

        public IRelayCommand RotateOyPlusCmd { get; }

        public IRelayCommand RotateOzMinusCmd { get; }

        public IRelayCommand RotateOzPlusCmd { get; }
    }
}
