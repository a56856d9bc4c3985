/*
 * Supplies the getters and event handlers behind the main window's navigation buttons, header,
 * progress bar and drag-and-drop area. Chain getters read through the current flip entity, global
 * view model or active tool view model, and fall back to false or null when that source is absent.
 * Static predicates decide whether the back, next, cancel and header elements show, using only
 * their arguments. A drag flows from DragNDrop, which gives hover feedback, to DragAndDropAsync,
 * which gathers the files, records their paths and passes them on, while DragNDropActive tracks
 * the hover state.
 */
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.TestAutomation;
using Dental.VisLib.Core;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Xaml;

namespace Dental.CAD.ViewModels
{
    public partial class MainViewModel : PaneViewModelBase
    {
        /************ FLIPCONTROLLEDVM SHIZZLE ************/
        private bool AllowReiteration(ITypeSafeChain c)
        {
            // With no flip entity set, reiteration is reported as not allowed.
            return _actualFlipEntity.ChainValue(c)?.AllowReiteration ?? false;
        }

        private bool AllowNoSelection(ITypeSafeChain c)
        {
            return _actualFlipEntity.ChainValue(c)?.AllowNoSelection ?? false;
        }

        private bool FlipControlConfigured(ITypeSafeChain c)
        {
            var xVm = _actualFlipEntity.ChainValue(c);
            // ChainValueOrNull lets a missing flag count as not configured, so the result is true
            // only when the entity reports multiple items.
            return xVm?.ContainsMultipleItems.ChainValueOrNull(c) ?? false;
        }

        private FlipControlTranslator Translator(ITypeSafeChain c)
        {
            return _actualFlipEntity.ChainValue(c)?.Translator;
        }
        /************ GLOBAL ACTION ************/


        private bool? GetDisplayGlobalAction(ITypeSafeChain c)
        {
            // Returns null rather than false when there is no global view model, so callers must
            // handle null.
            return GlobalVM.ChainValue(c)?.DisplayGlobalAction.ChainValue(c);
        }

        private string GetGlobalActionLabel(ITypeSafeChain c)
        {
            return GlobalVM.ChainValue(c)?.GlobalActionLabel.ChainValue(c);
        }

        private string GetGlobalActionButtonCaption(ITypeSafeChain c)
        {
            return GlobalVM.ChainValue(c)?.GlobalActionButtonCaption.ChainValue(c);
        }

        private string GetGlobalActionButtonHelp(ITypeSafeChain c)
        {
            return GlobalVM.ChainValue(c)?.GlobalActionButtonHelp.ChainValue(c);
        }

        private Task ExecuteGlobalActionAsync()
        {
            // Falls back to a completed task, so awaiting callers never receive null when no
            // global view model is set.
            return GlobalVM.Value?.GlobalActionAsync() ?? Task.CompletedTask;
        }

        /************ OPTIONAL VIEWMODEL & DRAGNDROP SUPPORT ************/
        private bool GetSupportDragNDrop(ITypeSafeChain c)
        {
            // False when there is no active tool or its flag is unset.
            return ActiveVM.ChainValue(c)?.SupportDragNDrop.ChainValueOrNull(c) ?? false;
        }

        private string GetDragNDropText(ITypeSafeChain c)
        {
            return ActiveVM.ChainValue(c)?.DragNDropText.ChainValue(c);
        }

        private string GetDragNDropImageURI(ITypeSafeChain c)
        {
            return ActiveVM.ChainValue(c)?.DragNDropImageURI.ChainValue(c);
        }

        private void OnActiveVMChanged(bool enforce, bool code, UIPropertyBase<bool?> self)
        {
            // Pushes the orientation-hiding flag to the 3D view, treating null as false. The
            // parameters are not used.
            App.Current.D3DMain.HideObjectsOnOrientation.Set(HideObjectsOnOrientation.Value ?? false);
        }

        private bool? GetHideObjectsOnOrientation(ITypeSafeChain c)
        {
            return ActiveVM.ChainValue(c)?.HideObjectsOnOrientation.ChainValue(c);
        }

        /*******************/

        internal static bool HasBackButton(Step currentStep, 
                                           BreadcrumbViewModel breadcrumbs, 
                                           ToolViewModelBase optionalVM, 
                                           bool navigationFunctionality, 
                                           bool backButtonAccess)
        {
            // Back needs access, navigation on, no optional tool, and a step other than the first.
            // For example, position 1 hides it and position 3 shows it. With null breadcrumbs the
            // comparison is null != 1, which is true, so that condition does not block the button.
            return backButtonAccess && 
                   breadcrumbs?.CurrentStepPosition(currentStep) != 1 &&
                   navigationFunctionality &&
                   optionalVM == null;

        }

        internal static bool HasNextButton(ToolViewModelBase optionalVM, 
                                           bool navigationFunctionality)
        {
            // When navigation is on, Next and Cancel never show together: Next needs no optional
            // tool and Cancel needs one.
            return navigationFunctionality && optionalVM == null;
        }

        internal static bool HasCancelButton(ToolViewModelBase optionalVM)
        {
            return optionalVM != null;
        }

        /// <summary>
        /// Whitespace-only strings count as having no value.
        /// </summary>
        internal static bool HasValue(string a) => !string.IsNullOrWhiteSpace(a);

        private void OnInfoPopupTextChanged(object s, string e)
        {
            InfoPopupText.Set(e);
        }

        /// <summary>
        /// Cancelling goes through the toggle path with a null tool.
        /// </summary>
        private Task CancelOptionalToolAsync() => ToggleOptionalToolAsync(null);

        /************ PROGRESS UI ************/
        private void SetProgressUI(MainViewModel o)
        {
            // During heavy GPU work the dispatcher is not queried at all, so the bar hides even
            // while tasks run. The parameter o is unused.
            var p = App.Current.D3DMain.RequiresHeavyGPUComputations ? null : ParallelAsyncTaskDispatcher.Instance.ReportProgress();

            if (p == null)
            {
                ProgressVisible.Set(false);
            }
            else
            {
                // NaN marks progress with no known fraction and switches the bar to indeterminate
                // mode.
                if (float.IsNaN(p.Value))
                {
                    ProgressIsIndeterminate.Set(true);
                }
                else
                {
                    ProgressIsIndeterminate.Set(false);
                    // The fraction is scaled to a percentage: 0.42 becomes 42.
                    ProgressValue.Set((double)(p.Value * 100f));
                }

                ProgressVisible.Set(true);
            }
        }
        /************ OVERLAY CONTROL HEADER STUFF ************/


        internal static bool HasHeader(UIElement overlayControl, bool displayGlobalAction)
        {
            // The header shows only when there is no overlay control and no global action.
            return overlayControl == null && !displayGlobalAction;
        }

        private bool RequestShowReorientationOptions(bool canUndo, bool canRedo, bool backButtonShown, BreadcrumbViewModel breadcrumbs)
        {
            // With TotalSteps 5 and position 5, only undo or redo can request the options. At
            // position 3, a shown back button is enough.
            return canUndo || canRedo || (backButtonShown && breadcrumbs != null && breadcrumbs.CurrentStepPosition(CurrentStep.Value) != breadcrumbs.TotalSteps);
        }

        internal static string NextButtonLabel(string nextButtonCustomCaption, string nextButtonCodeCaption)
        {
            // A custom caption wins unless it is null or blank.
            return string.IsNullOrWhiteSpace(nextButtonCustomCaption) ? nextButtonCodeCaption : nextButtonCustomCaption;
        }

#pragma warning disable UEBuildProperty0
        private void DragNDrop(DragEventArgs e)
        {
            // This return sits before the try block, so unsupported drags are left unhandled and
            // are not marked Handled.
            if (!SupportDragNDrop.Value) return;

            try
            {
                // Copy is what tells the source the drop will be accepted.
                e.AcceptedOperation = DataPackageOperation.Copy;

                DragNDropActive.Set(true);

                // Without an override object, only acceptance and the active flag are set.
                if (e.DragUIOverride == null) return;

                e.DragUIOverride.Caption = DragNDropText.Value;
                e.DragUIOverride.IsCaptionVisible = true;
                e.DragUIOverride.IsGlyphVisible = true;

                var imageURI = DragNDropImageURI.Value;

                // Without an image, the caption and glyph still show.
                if (string.IsNullOrWhiteSpace(imageURI)) return;

                // RelativeOrAbsolute accepts both URI forms. A malformed string throws here and is
                // logged by the catch below.
                e.DragUIOverride.SetContentFromBitmapImage(new BitmapImage(new Uri(imageURI, UriKind.RelativeOrAbsolute)));
                e.DragUIOverride.IsContentVisible = true;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private async Task DragAndDropAsync(DragEventArgs e)
        {
            // The flag is cleared first, so the hover highlight ends even when the drop is
            // unsupported or fails.
            DragNDropActive.Set(false);

            if (!SupportDragNDrop.Value) return;

            try
            {
                if (e.DataView.Contains(StandardDataFormats.StorageItems))
                {
                    var items = await e.DataView.GetStorageItemsAsync();

                    if (items.Any())
                    {
                        var files = new List<LTSFile>();

                        foreach (var item in items)
                        {
                            if (item is StorageFile sf)
                            {
                                // Both type checks run for each item; plain files are converted
                                // one by one.
                                files.Add(await LTSFile.FromUWPAsync(sf));
                            }

                            if (item is StorageFolder sfo)
                            {
                                // Folders are expanded recursively, so only files reach the list.
                                files.AddRange(await (await LTSFolder.FromUWPAsync(sfo)).GetRecursiveFilesAsync());
                            }
                        }

                        // Paths are recorded before the files are handed on.
                        ChangesCapture.Instance.AddDND(files.Select(file => file.Path).ToArray());

                        // This calls the overload that takes the file list, not this event handler
                        // again.
                        await DragAndDropAsync(files);
                    }
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }
            finally
            {
                e.Handled = true;
            }
        }
#pragma warning restore UEBuildProperty0

        private void DropEntered()
        {
            // Entering the drop area turns the highlight on, and leaving it turns it off again.
            DragNDropActive.Set(true);
        }

        private void DropExited()
        {
            DragNDropActive.Set(false);
        }
    }
}
