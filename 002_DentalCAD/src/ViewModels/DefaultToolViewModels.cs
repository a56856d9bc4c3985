/*
 * Three tool view models live here. ContentSliderToolViewModel builds a list of image entries from
 * ContentImages and resource strings, and keeps a clamped SelectedIndex from which the shown
 * image, text and description are computed; 3D panel events, resource names and filters move that
 * index to a matching entry. CopyViewModel runs the copy tool from input slot 0 into Outputs.
 * CorrectionAreasViewModel maps the chosen plane method onto DataManager's setting, then refreshes
 * slot matches, re-suggests planes unless history is being restored, updates renderer modes and
 * media, and records history items when its planes move.
 */
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Dental.Utils.Core;
using static Dental.CAD.Manager.DataManager;
using System.Collections.Concurrent;


namespace Dental.CAD.ViewModels
{
    public class ContentSliderToolViewModel : ToolViewModelBase
    {

        #region Constructor Front End

        /// <summary>
        /// One slider entry; ImageKey is "Image_" plus the resource name and is what filtering and
        /// name lookup search, while DentalObjects holds object names compared case-insensitively
        /// with eDentalObject.ToString().
        /// </summary>
        private class Content
        {
            public string ContentDescription { get; set; } = default!;
            public string ImagePath { get; set; } = default!;
            public string ImageKey { get; set; } = default!;
            public string ImageText { get; set; } = default!;

            public List<string> DentalObjects { get; set; } = default!;
        }

        public readonly UIPropertyC<string> SelectedImage;
        public readonly UIProperty<string> SelectedImageText;
        public readonly UIPropertyC<string> SelectedDescription;
        public readonly UIPropertyS<int> SelectedIndex;
        public readonly UIPropertyS<double> ShrunkWidth;

        /// <summary>
        /// _allContent holds every entry built in AfterInitialization; _currentContent is the
        /// subset left by FilterContent, and every index, range check and lookup refers to it.
        /// </summary>
        readonly List<Content> _allContent = [];
        readonly List<Content> _currentContent = [];

        public ContentSliderToolViewModel(ToolViewModelBase.CtorArgs args) : base(args)
        {
            #region SelectedIndex

            // Every value set here passes through Validate, so the index is always clamped to the
            // current list.
            SelectedIndex = new(UID(nameof(SelectedIndex)), new UIPropertyCA<int>(Validate) { });


            // Both flags are recomputed from SelectedIndex: with 3 entries, index 2 gives CanNext
            // false and index 0 gives CanPrev false.
            Property<bool> CanNext = new(AutoCompute.Get(SelectedIndex, i => i < _currentContent.Count - 1));
            Property<bool> CanPrev = new(AutoCompute.Get(SelectedIndex, i => i > 0));



            // Math.Max keeps the upper bound at 0 for an empty list, so Clamp never gets min above
            // max; with 5 entries, 7 becomes 4 and -1 becomes 0, and with none every value becomes
            // 0.
            int Validate(int value, PropertyBase<int> self) => Math.Clamp(value, 0, Math.Max(0, _currentContent.Count - 1));

            #endregion
            #region SelectedImage, SelectedImageText, SelectedDescription

            // On an empty list the clamped index 0 is still out of range, so InRange makes these
            // three properties yield empty strings instead of throwing.
            SelectedImage = new(UID(nameof(SelectedImage)), UIAutoCompute.Get(SelectedIndex, i => InRange(i) ? _currentContent[i].ImagePath : string.Empty));
            SelectedImageText = new(UID(nameof(SelectedImageText)), UIAutoCompute.Get(SelectedIndex, i => InRange(i) ? _currentContent[i].ImageText : string.Empty));
            SelectedDescription = new(UID(nameof(SelectedDescription)), UIAutoCompute.Get(SelectedIndex, i => InRange(i) ? _currentContent[i].ContentDescription : string.Empty));

            #endregion
            #region Commands

            // The commands are enabled only while CanNext or CanPrev holds.
            SliderNextCommand = new RelayCommand(RCCA(nameof(SliderNextCommand)), new RelayCommand.CA(true, CanNext), GoNext);
            SliderPreviousCommand = new RelayCommand(RCCA(nameof(SliderPreviousCommand)), new RelayCommand.CA(true, CanPrev), GoPrevious);

            #endregion
            #region SkipExpertInteraction

            SkipExpertInteraction.Set(true);

            #endregion
            #region ShrunkWidth

            // The width follows WidgetsWidth less 20 with a floor of 100: 300 gives 280, 110 gives
            // 100.
            ShrunkWidth = new(UID(nameof(ShrunkWidth)), UIAutoCompute.Get(App.Current.MainViewModel.WidgetsWidth, ww => Math.Max(100, ww - 20)));

            #endregion
        }

        private bool InRange(int i) => i >= 0 && i < _currentContent.Count;

        public override void AfterInitialization()
        {
            base.AfterInitialization();

            // Both lists are cleared first so that running initialization again does not duplicate
            // entries.
            _allContent.Clear();
            _currentContent.Clear();

            foreach (var cont in ContentImages)
            {
                _allContent.Add(new Content()
                {
                    ContentDescription = Resources.GetStringOrDefault($"Description_{cont.XMLResourceName}", ""),
                    ImageKey = $"Image_{cont.XMLResourceName}",
                    ImagePath = AsyncTasks.GetImagePath($"Image_{cont.XMLResourceName}"),
                    ImageText = Resources.GetStringOrDefault($"ImageTextLayout_{cont.XMLResourceName}", ""),
                    DentalObjects = cont.XMLDentalObjects
                });
            }

            // The slider starts unfiltered, showing every entry.
            _currentContent.AddRange(_allContent);

            SelectedIndex.Set(0, true);
            // The panel event handler forwards to the eDentalObject overload of ShowSliderImage.
            D3DPanel.ShowSliderImage += ShowSliderImage;
        }

        private void ShowSliderImage(object? sender, eDentalObject e)
        {
            this.ShowSliderImage(e);
        }

        /// <summary>
        /// The object itself is tried first; if no entry lists it, its polyline object is tried
        /// when one exists, and if neither matches the selection stays as it was.
        /// </summary>
        public void ShowSliderImage(eDentalObject o)
        {
            if (this.FindIndexFor(o))
                return;

            eDentalObject line = o.GetPolylineOf();

            if (!line.IsNull())
                FindIndexFor(line);
        }

        /// <summary>
        /// Selects the first entry whose image path or key contains the name, ignoring case; the
        /// selection is unchanged when nothing matches.
        /// </summary>
        public void ShowSliderImage(string resourceName)
        {
            FindIndexFor(resourceName);
        }


        public void FilterContent(string filter)
        {
            if (_allContent == null)
                throw new InvalidOperationException("_originalContent is not initialized yet.");


            // A substring match on ImageKey ignoring case, so the filter "abc" keeps an entry
            // keyed "Image_xAbc".
            var filtered = _allContent.Where(o => o.ImageKey.Contains(filter, StringComparison.InvariantCultureIgnoreCase)).ToList();


            // A filter that matches nothing leaves the current list and selection untouched, so
            // filtering never empties the slider.
            if (!filtered.Any())
                return;


            lock (_currentContent)
            {
                _currentContent.Clear();
                _currentContent.AddRange(filtered);
            }

            // The index returns to the first entry of the new list, which also refreshes the
            // derived image, text and description.
            SelectedIndex.Set(0, true);

        }

        private bool FindIndexFor(eDentalObject ob)
        {
            var el = _currentContent.FirstOrDefault(o => o.DentalObjects.Contains(ob.ToString(), StringComparer.InvariantCultureIgnoreCase));

            if (el == null)
                return false;

            // The entry's position is found by reference equality of its DentalObjects list, so
            // the first entry sharing that list instance is selected.
            int i = _currentContent.FindIndex(o => o.DentalObjects == el.DentalObjects);

            if (i == -1)
                return false;

            SelectedIndex.Set(i);
            return true;
        }

        private bool FindIndexFor(string resourceName)
        {
            int i = _currentContent.FindIndex(o => o.ImagePath.Contains(resourceName, StringComparison.InvariantCultureIgnoreCase) || o.ImageKey.Contains(resourceName, StringComparison.InvariantCultureIgnoreCase));

            if (i < 0)
                return false;

            SelectedIndex.Set(i);
            return true;
        }

        private void GoPrevious()
        {
            // Validate clamps the result, so stepping below 0 stays at 0 even if the command is
            // invoked while disabled.
            SelectedIndex.Set(SelectedIndex.Value - 1);

        }

        private void GoNext()
        {
            // Stepping past the last entry is clamped back to the last index.
            SelectedIndex.Set(SelectedIndex.Value + 1);
        }

        public IRelayCommand SliderNextCommand { get; private set; }
        public IRelayCommand SliderPreviousCommand { get; private set; }

        #endregion
    }
    #region Copy


    /// <summary>
    /// Copies the objects of input slot 0 into Outputs and returns the tool task's success after
    /// waiting for it and reporting its status.
    /// </summary>
    public class CopyViewModel : GenericToolViewModel
    {
        public CopyViewModel(CtorArgs args) : base(args)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            return await Dental.CAD.Tools.Tools.Copy(ConvertInputSlot(0), Outputs).WaitUntilFinishedAndReportStatus();
            
        }

    }

    #endregion
    #region Correction Areas

    public class CorrectionAreasViewModel : ToolViewModelBase
    {
        public enum ECorrectionPlanesMethod
        {
            /// <summary>
            /// Undefined is the initial value; UpdateVisibilityAsync does nothing while it is set.
            /// </summary>
            Undefined = -1,

            TIF,
            Gerber,
            SimpleMA
        }

        public CorrectionAreasViewModel() : this(CtorArgs.Default) { }
        public CorrectionAreasViewModel(CtorArgs args) : base(args)
        {
            CorrectionPlanesMethod = new(UID(nameof(CorrectionPlanesMethod)), new AsyncUIPropertyCA<ECorrectionPlanesMethod>(async (enforce, self) =>
            {

                // SimpleMA and Undefined both map to BasicModelAnalysis in DataManager.
                switch (self.Value)
                {
                    case ECorrectionPlanesMethod.Gerber:
                        DataManager.Instance.CorrectionAreaMethod = eCorrectionAreaMethod.Gerber;
                        break;
                    case ECorrectionPlanesMethod.TIF:
                        DataManager.Instance.CorrectionAreaMethod = eCorrectionAreaMethod.TIF;
                        break;
                    default:
                        DataManager.Instance.CorrectionAreaMethod = eCorrectionAreaMethod.BasicModelAnalysis;
                        break;
                }

                // Slot matches are refreshed before re-suggesting and updating visibility, which
                // both read the tool's slots.
                await UpdateSlotMatchesAsync();

                // During a history restore the planes come from the restored state, so
                // re-suggesting them is skipped.
                if (!HistoryManager.Instance.IsRestoring)
                {
                    await AutoDetectImplAsync();
                }

                await UpdateVisibilityAsync();

               
                SetMediaElements();
            }, defaultValue: ECorrectionPlanesMethod.Undefined));
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            if (show)
            {
                // The callback is registered only while the tool is shown and removed on hide, so
                // plane moves made elsewhere create no history entry for this tool.
                CorrectionAreaPlaneRenderer.ChangedAsync.Add(CallbackAsync);

                if (!HistoryManager.Instance.IsRestoring)
                {
                    // On show the method is synced from DataManager, which runs the full property
                    // callback.
                    await CorrectionPlanesMethod.SetAsync(GetMethodFromSettings());
                }
            }
            else
            {
                CorrectionAreaPlaneRenderer.ChangedAsync.Remove(CallbackAsync);
            }

            await base.OnVisibilityChanged(show);
        }

        public override void ResetToStandardView()
        {
            base.ResetToStandardView();

            PreferredZoom = 0.75f;
        }

        /// <summary>
        /// Inverse of the mapping in the property callback; any setting other than TIF or Gerber
        /// becomes SimpleMA.
        /// </summary>
        private static ECorrectionPlanesMethod GetMethodFromSettings()
        {
            ECorrectionPlanesMethod cpm;

            switch (DataManager.Instance.CorrectionAreaMethod)
            {
                case eCorrectionAreaMethod.TIF:
                    cpm = ECorrectionPlanesMethod.TIF;
                    break;
                case eCorrectionAreaMethod.Gerber:
                    cpm = ECorrectionPlanesMethod.Gerber;
                    break;
                default:
                    cpm = ECorrectionPlanesMethod.SimpleMA;
                    break;
            }

            return cpm;
        }

        /// <summary>
        /// With no reference object both properties give false.
        /// </summary>
        public bool IsUpperJaw { get => GetReference()?.IsUpper() ?? false; }
        public bool ShowCorrectionMethodSelection { get => (SettingsStoreCAD.AdvancedModelAnalysisIsOn && (GetReference()?.IsUpper() ?? false)); }

        private Task CallbackAsync(eDentalObject e)
        {
            // Only planes that are outputs of this tool add a "HistoryItem_MovePlane" entry.
            if (!Outputs.Contains(e))
                return Task.CompletedTask;

            return History.HistoryManager.AddHistoryItemAsync(this, "HistoryItem_MovePlane");
        }
        public readonly AsyncUIPropertyS<ECorrectionPlanesMethod> CorrectionPlanesMethod;

        public IRelayCommand AutoDetectCommand { get; private set; }


        /// <summary>
        /// Re-suggests each output that has a plane renderer, one at a time; a single history entry
        /// is added if any of them succeeded, so three outputs with one success give one entry.
        /// </summary>
        private async Task AutoDetectImplAsync()
        {
            bool success = false;


            foreach (eDentalObject dentalObject in Outputs)
            {
                CorrectionAreaPlaneRenderer? r = App.Current.D3DMain.GetRenderer<CorrectionAreaPlaneRenderer>(dentalObject);

                if (r == null)
                    continue;

                // The renderer's two-point mode is captured before re-suggesting and set back
                // afterwards.
                bool restoreState = r.TwoPointMode;

                var task =
                Dental.CAD.Tools.Tools.ReSuggest([r.CurrentDentalObject])!;

                await task.WaitUntilFinished();

                await r.SetTwoPointModeAsync(restoreState);

                success |= task.Succeeded;
            }

            if (success)
            {
                await History.HistoryManager.AddHistoryItemAsync(this, "HistoryItem_AutoDetect");
            }
        }

        private async Task UpdateVisibilityAsync()
        {
            if (ECorrectionPlanesMethod.Undefined == CorrectionPlanesMethod.Value)
                return;

            bool isGerber = ECorrectionPlanesMethod.Gerber == CorrectionPlanesMethod.Value;
            bool isSimpleMA = ECorrectionPlanesMethod.SimpleMA == CorrectionPlanesMethod.Value;

            D3DApp target = App.Current.D3DMain;

            // The camera looks from the top for an upper jaw and from the bottom otherwise.
            App.Current.D3DMain.SetViewProjection(IsUpperJaw ? D3DApp.EViewProjection.TopView : D3DApp.EViewProjection.BottomView);

            var planesSlot = ConvertInputSlot(1, ETernary.Yes);

            foreach (eDentalObject o in planesSlot)
            {
                CorrectionAreaPlaneRenderer? r = target.GetRenderer<CorrectionAreaPlaneRenderer>(o);

                if (r == null)
                    continue;


                // Every plane renderer in slot 1 gets the Gerber flag of the current method.
                r.IsGerber = isGerber;
            }

            // Only gingiva-line and margin-line planes change two-point mode: on for Gerber and
            // SimpleMA, off for TIF.
            foreach (eDentalObject o in planesSlot.Where(o => o.HasFlag(eDentalObject.Occlusion_CorrectionArea_GingivaLine) ||
                                                              o.HasFlag(eDentalObject.PreparationLine_CorrectionArea_MarginLine)))
            {
                CorrectionAreaPlaneRenderer? r = target.GetRenderer<CorrectionAreaPlaneRenderer>(o);

                if (r == null)
                    continue;


                if (isGerber || isSimpleMA)
                {
                    await r.SetTwoPointModeAsync(true);
                }
                else
                {
                    await r.SetTwoPointModeAsync(false);
                }
            }
        }


        /// <summary>
        /// The opposing styles receive !isGerber and the Gerber styles isGerber through the Style
        /// constructor, so they swap when the method changes; slot 0 is never grabbable and unknown
        /// slots yield null.
        /// </summary>
        public override Style GetStyle(int slot, eDentalObject o)
        {
            bool isGerber = ECorrectionPlanesMethod.Gerber == CorrectionPlanesMethod.Value;

            Style sourceGrabable = new() { CanGrab = true, Reference = this.GetReference() };
            Style source = new() { Reference = this.GetReference() };
            Style opposingGrabable = new(!isGerber) { CanGrab = true, Reference = this.GetReference() };
            Style opposing = new(!isGerber) { Reference = this.GetReference() };
            Style gerberGrabable = new(isGerber) { CanGrab = true, Reference = this.GetReference() };
            Style gerber = new(isGerber) { Reference = this.GetReference() };

            return slot switch
            {
                -1 => sourceGrabable,
                0 => new Style() { CanGrab = false },
                1 => sourceGrabable,
                2 => opposingGrabable,
                3 => gerberGrabable,
                4 => source,
                5 => opposing,
                6 => gerber,
                _ => null!,
            };
        }


        protected override async Task RestoreToolStateAsync(Messages.RestoreToolStateMessage e)
        {
            await base.RestoreToolStateAsync(e);

            // Settings are reloaded first so GetMethodFromSettings reads the restored method.
            await HistoryManager.Instance.ReloadSettingsAsync();

            // The steps that follow are the same ones the method property callback runs, without
            // re-suggesting planes.
            await CorrectionPlanesMethod.SetAsync(GetMethodFromSettings(), true, false);

            await UpdateSlotMatchesAsync();

            await UpdateVisibilityAsync();

            SetMediaElements();
        }
    }
    #endregion
}
