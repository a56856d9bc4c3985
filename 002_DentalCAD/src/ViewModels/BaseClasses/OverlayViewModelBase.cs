/*
 * Single-control form of the overlay pattern: while the tool is visible, a fresh overlay control
 * is bound to this view model and published to the main view model's OverlayControl slot. On hide
 * it is cleared before the base handler runs; on show it is created after the base handler runs.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.BaseClasses {
    public class OverlayViewModelBase<TOverlay> : ToolViewModelBase where TOverlay : UserControl, new() {
        private TOverlay _overlayControl;

        public OverlayViewModelBase(CtorArgs args) : base(args) {
        }

        public override async Task OnVisibilityChanged(bool show) {
            if (!show) {
                await SetControlAsync(default);
            }
            await base.OnVisibilityChanged(show);
            if (show) {
                var control = await AsyncTasks.RunInUIAsync(() => new TOverlay());
                await SetControlAsync(control);
            }
        }


        private async Task SetControlAsync(TOverlay value) {
            await AsyncTasks.RunInUIAsync(() => {
                // The swap hands back the displaced control, which loses its DataContext and
                // collapses. A null value leaves the slot empty.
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
    }
}
