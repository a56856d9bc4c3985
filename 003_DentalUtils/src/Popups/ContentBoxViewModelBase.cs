/*
 * Holds the state behind a content box: its result, hosting dialog and size, plus the primary and
 * secondary commands its buttons bind to. The primary command records Ok and the secondary records
 * Cancel, and each then hides the hosting dialog. Derived classes can override these handlers and
 * the can-execute checks.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Popups
{
    public class ContentBoxViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Written only by the two command handlers; otherwise it keeps the enum's default value.
        /// </summary>
        private EDialogResult _dialogResult;
        private ContentDialog _hostingDialog;
        private ContentBoxSize _boxSize = new();

        public ContentBoxViewModelBase()
        {
            PrimaryCommand = new AsyncRelayCommand(RCCA(nameof(PrimaryCommand), false, false, false, false), new AsyncRelayCommand.CA(CanPrimaryExecute), OnPrimaryImplAsync);
            SecondaryCommand = new RelayCommand(RCCA(nameof(SecondaryCommand), false, false, false, false), new RelayCommand.CA(CanSecondaryExecute), OnSecondaryExecuted);
        }

        public EDialogResult DialogResult
        {
            get => _dialogResult;
            private set => _dialogResult = value;
        }

        public ContentBoxSize BoxSize
        {
            get => _boxSize;
            set => Set(ref _boxSize, value);
        }

        public IRelayCommand PrimaryCommand { get; }

        public IRelayCommand SecondaryCommand { get; }

        /// <summary>
        /// An override that skips this base logic leaves DialogResult unchanged and the dialog
        /// open.
        /// </summary>
        protected virtual Task OnPrimaryImplAsync()
        {
            DialogResult = EDialogResult.Ok;
            CloseDialog();
            return Task.CompletedTask;
        }

        protected virtual void OnSecondaryExecuted()
        {
            DialogResult = EDialogResult.Cancel;
            CloseDialog();
        }

        protected virtual bool CanPrimaryExecute()
        {
            return true;
        }

        protected virtual bool CanSecondaryExecute()
        {
            return true;
        }

        private void CloseDialog()
        {
            // Does nothing if HostingDialog was never set, as when no ContentBox has hosted this
            // model.
            _hostingDialog?.Hide();
        }

        /// <summary>
        /// Call this after any state read by the can-execute overrides changes, so bound buttons
        /// re-query whether they are enabled.
        /// </summary>
        public void RefreshCommands()
        {
            PrimaryCommand.RaiseCanExecuteChanged();
            SecondaryCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(PrimaryCommand));
            RaisePropertyChanged(nameof(SecondaryCommand));
        }

        public ContentDialog HostingDialog
        {
            get => _hostingDialog;
            set => _hostingDialog = value;
        }
    }
}
