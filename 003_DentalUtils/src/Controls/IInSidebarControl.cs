/*
 * A sidebar user control hands its shown flag and its open and closed storyboards to a helper. The
 * helper passes each new shown property to a change response. When that response fires, the helper
 * tells the control's view model that it is opening or closing, refreshes the model on opening if
 * it was not visible, and plays the matching storyboard through the control's SetState.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml.Media.Animation;

namespace Dental.Utils.Controls
{
    public abstract class InSidebarControlBase : Microsoft.UI.Xaml.Controls.UserControl, IInSidebarControl
    {
        private readonly InSidebarControlHelper _helper;
        protected InSidebarControlBase()
        {
            _helper = new(this);
        }

        public UIPropertyS<bool> IsShownUIP
        {
            get => _helper.IsShownUIP;
            set => _helper.IsShownUIP = value;
        }
        public Storyboard OpenedState
        {
            get => _helper.OpenedState;
            set => _helper.OpenedState = value;
        }

        public Storyboard ClosedState
        {
            get => _helper.ClosedState;
            set => _helper.ClosedState = value;
        }

        public void SetState(Storyboard state)
        {
            if (state is null)
                return;
            // Queued on the UI thread without waiting. The storyboard is stopped before its
            // children are retargeted, and every child is aimed at this control before Begin.
            AsyncTasks.RunInUINoWait((AsyncTasks.SyncMethod)(() =>
            {
                state.Stop();
                foreach (var st in state.Children)
                    Storyboard.SetTarget(st, this);
                state.Begin();
            }));
        }

        object IInSidebarControl.DataContext => DataContext;
    }
    public class InSidebarControlHelper
    {
        private readonly IInSidebarControl _originator;
        private UIPropertyS<bool> _isShownUip;
        private readonly ChangeResponse<bool> _isShownResponse;
        /// <summary>
        /// Last view model seen. It is used when the data context is no longer an
        /// InSidebarViewModelBase, so a close after the context is cleared still reaches the model
        /// that was opened. It is then overwritten with the current context, possibly null.
        /// </summary>
        private InSidebarViewModelBase _lastDC = null;

        public InSidebarControlHelper(IInSidebarControl originator)
        {
            _originator = originator;
            _isShownResponse = new(e =>
                {
                    var dc = _originator.DataContext as InSidebarViewModelBase;
                    ProcessEvent(e, dc ?? _lastDC);
                    _lastDC = dc;
                }, true);
        }
        public UIPropertyS<bool> IsShownUIP
        {
            get => _isShownUip;

            set
            {
                _isShownUip = value;
                _isShownResponse.Switch(value, false);
                // A null property counts as hidden, so assigning null plays ClosedState.
                if (_isShownUip?.Value ?? false)
                    _originator?.SetState(OpenedState);
                else
                    _originator?.SetState(ClosedState);
            }
        }
        private void ProcessEvent(IPropertyByType<bool> e, InSidebarViewModelBase dc)
        {
            if (e.ReadonlyValue)
            {
                // Visibility is read before OnOpeningSidebar runs. Refresh and RefreshAsync run
                // only when the model was not already visible, and a model that implements both
                // interfaces gets both calls.
                var isOpen = dc?.IsVisible ?? false;
                dc?.OnOpeningSidebar();
                if (!isOpen)
                {
                    (dc as IRefresh)?.Refresh();
                    if (dc is IRefreshAsync iRefreshAsync)
                        iRefreshAsync.RefreshAsync().FireAndForget();
                }

                _originator?.SetState(OpenedState);
            }
            else
            {
                dc?.OnClosingSidebar();
                _originator?.SetState(ClosedState);
            }
        }

        public Storyboard OpenedState { get; set; }
        public Storyboard ClosedState { get; set; }
    }
}
