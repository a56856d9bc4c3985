/*
 * Runs an export followed by screenshots and reports progress and the outcome through ExportState,
 * which the view binds to. The button state is reset each time the view is shown.
 */
using MVVM_Command = Dental.Utils.MVVM.RelayCommands;
using MVVM = Dental.Utils.MVVM;
using Dental.Utils;
using Dental.CAD.Manager;

namespace Dental.CAD.ViewModels
{
    public class ExportSTLViewModel : ExportViewModelBase
    {
        public readonly MVVM.AsyncButtonHelper
            ExportState = new MVVM.AsyncButtonHelper();

        public ExportSTLViewModel()
            : this(CtorArgs.Default)
        { }

        public ExportSTLViewModel(CtorArgs args)
            :base(args)
        {
            // The command is built with FeatureManager.ExportFeature and runs ExecuteButtonAsync.
            ExportCommand = new MVVM_Command.AsyncRelayCommand(this.RCCA(),
                new MVVM_Command.AsyncRelayCommand.CA(true, FeatureManager.ExportFeature), () => ExecuteButtonAsync());
        }

        public override Task OnVisibilityChanged(bool show)
        {
            if (show)
            {
                // Clears the result of the last export so a reopened view starts fresh.
                this.ExportState.Reset();
            }
            return base.OnVisibilityChanged(show);
        }

        /// <summary>
        /// Success or Error depends only on the screenshot result. If the export or the screenshots
        /// throw, State keeps its old value and the exception propagates, while the finally block
        /// still clears InProgress. The busy region is disposed when the block ends, even on
        /// failure.
        /// </summary>
        protected async Task ExecuteButtonAsync()
        {
            try
            {
                ExportState.InProgress.Set(true);
                ExportState.Message.Set(Resources.GetString("MessageHistoryExportAbutment"));
                using (new BusyMessage.RegionByResource("MessageHistoryExportAbutment"))
                {
                    await ExecuteAsync();
                    if (!await MakeScreenshotsAsync())
                    {
                        ExportState.State.Set(Utils.Controls.EState.Error);
                        ExportState.Message.Set(Resources.GetString("WizardContent_ExportFeedback_Error1"));
                    }
                    else
                    {
                        ExportState.State.Set(Utils.Controls.EState.Success);
                        ExportState.Message.Set(Resources.GetString("WizardContent_ExportFeedback"));
                    }
                }
            }
            finally
            {
                ExportState.InProgress.Set(false);
            }
        }

        public MVVM_Command.IRelayCommand ExportCommand { get; private set; }
    }
}
