/*
 * Base for tool view models that show three user controls, one each for the main view model's
 * side, top and overlay slots, while the tool is visible. On show, a fresh instance of each
 * generic control type is created on the UI thread and installed. On hide, all three slots are
 * cleared before the base visibility handler runs. Each setter swaps the stored control, detaches
 * the old one by dropping its DataContext and collapsing it, binds the new one to this view model,
 * and publishes it, or null, to the matching slot.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.BaseClasses
{
    public class SideOverlayTopViewModelBase<TOverlay, TTop, TSide> : ToolViewModelBase
        where TOverlay : UserControl, new()
        where TTop : UserControl, new()
        where TSide : UserControl, new()
    {
        //----------------------
        // Constructor
        //----------------------
        public SideOverlayTopViewModelBase(CtorArgs args) : base(args)
        {
        }

        //--------------------------
        // ViewModelBase Overrides
        //--------------------------
        public override async Task OnVisibilityChanged(bool show)
        {
            // Clearing comes before the base handler, and installing comes after it, so the
            // controls exist only while the base considers the tool shown.
            if (!show)
            {
                await SetSideControlAsync(null);
                await SetTopControlAsync(null);
                await SetOverlayControlAsync(null);
            }

            await base.OnVisibilityChanged(show);

            if (show)
            {
                // Each control is constructed inside RunInUIAsync, so construction happens on the
                // UI thread. The slots are filled one after another: side, then top, then overlay.
                await SetSideControlAsync(await AsyncTasks.RunInUIAsync(() => new TSide()));
                await SetTopControlAsync(await AsyncTasks.RunInUIAsync(() => new TTop()));
                await SetOverlayControlAsync(await AsyncTasks.RunInUIAsync(() => new TOverlay()));
            }
        }

        //--------------------------
        // Control Setters
        //--------------------------
        private async Task SetOverlayControlAsync(TOverlay value)
        {
            await AsyncTasks.RunInUIAsync(() =>
            {
                // Exchange returns the control that was installed, so the same control is not
                // detached twice. Passing null only detaches it.
                var c = Interlocked.Exchange(ref _overlayControl, value);

                if (null != c)
                {
                    // Clearing DataContext cuts the discarded control's bindings to this view
                    // model.
                    c.DataContext = null;
                    c.Visibility = Visibility.Collapsed;
                }

                if (null != value)
                {
                    value.Visibility = Visibility.Visible;
                    value.DataContext = this;
                }

                // The slot is set even when value is null, which empties it on hide.
                App.Current.MainViewModel.OverlayControl.Set(value);
            });
        }

        private async Task SetTopControlAsync(TTop value)
        {
            await AsyncTasks.RunInUIAsync(() =>
            {
                // Same swap, detach and bind sequence as the overlay setter, applied to the top
                // slot.
                var c = Interlocked.Exchange(ref _topControl, value);

                if (null != c)
                {
                    c.DataContext = null;
                    c.Visibility = Visibility.Collapsed;
                }

                if (null != value)
                {
                    value.Visibility = Visibility.Visible;
                    value.DataContext = this;
                }

                App.Current.MainViewModel.TopControl.Set(value);
            });
        }

        private async Task SetSideControlAsync(TSide value)
        {
            await AsyncTasks.RunInUIAsync(() =>
            {
                // Same sequence again, for the side slot.
                var c = Interlocked.Exchange(ref _sideControl, value);

                if (null != c)
                {
                    c.DataContext = null;
                    c.Visibility = Visibility.Collapsed;
                }

                if (null != value)
                {
                    value.Visibility = Visibility.Visible;
                    value.DataContext = this;
                }

                App.Current.MainViewModel.SideControl.Set(value);
            });
        }

        //--------------------------
        // Member variables
        //--------------------------
        private TOverlay _overlayControl;
        /// <summary>
        /// Each control field holds the instance currently installed in its slot, or null after
        /// hiding. The fields are written only through Interlocked.Exchange in the setters.
        /// </summary>
        private TTop _topControl;
        private TSide _sideControl;
    }
}
