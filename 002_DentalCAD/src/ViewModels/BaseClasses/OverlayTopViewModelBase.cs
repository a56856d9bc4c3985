/*
 * Keeps one overlay control and one top control for this tool while it is visible. Both are bound
 * to this view model and published to the main view model's OverlayControl and TopControl slots.
 * OnVisibilityChanged sets the order: on hide, both controls are detached before the base handler
 * runs; on show, the base runs first and then new controls are installed.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.BaseClasses {
    public class OverlayTopViewModelBase<TOverlay, TTop> : ToolViewModelBase where TOverlay : UserControl, new() where TTop : UserControl, new() {
        private TOverlay _overlayControl;
        private TTop _topControl;

        public OverlayTopViewModelBase(CtorArgs args) : base(args) {
        }

        public override async Task OnVisibilityChanged(bool show) {
            if (!show) {
                // Passing default (null) only releases the current control: it is unbound and
                // collapsed, and the main slot is set to null.
                await SetTopControlAsync(default);
                await SetOverlayControlAsync(default);
            }
            await base.OnVisibilityChanged(show);
            if (show) {
                // Each show builds fresh instances on the UI thread instead of reusing earlier
                // ones, so a control never outlives one visible period.
                await SetTopControlAsync(await AsyncTasks.RunInUIAsync(() => new TTop()));
                await SetOverlayControlAsync(await AsyncTasks.RunInUIAsync(() => new TOverlay()));
            }
        }

        private async Task SetOverlayControlAsync(TOverlay value) {
            await AsyncTasks.RunInUIAsync(() => {
                // Exchange stores the new control and returns the previous one, so the previous
                // control can be unbound and hidden.
                var old = Interlocked.Exchange(ref _overlayControl, value);
                if (null != old) {
                    old.DataContext = null;
                    old.Visibility = Visibility.Collapsed;
                }
                if (null != value) {
                    value.Visibility = Visibility.Visible;
                    value.DataContext = this;
                }
                App.Current.MainViewModel.OverlayControl.Set(value);
            });
        }

        private async Task SetTopControlAsync(TTop value) {
            await AsyncTasks.RunInUIAsync(() => {
                var old = Interlocked.Exchange(ref _topControl, value);
                if (null != old) {
                    old.DataContext = null;
                    old.Visibility = Visibility.Collapsed;
                }
                if (null != value) {
                    value.Visibility = Visibility.Visible;
                    value.DataContext = this;
                }
                App.Current.MainViewModel.TopControl.Set(value);
            });
        }
    }
}
