/*
 * Backs the export dialog: it shows the project path, with null turned into an empty string, and
 * turns a button's string parameter into the dialog's result before hiding it.
 */
using Dental.CAD.UserControls;
using Dental.Utils;
using MVVM_ManagedProperties = Dental.Utils.MVVM.ManagedProperties;
using MVVM = Dental.Utils.MVVM;
using MVVM_Command = Dental.Utils.MVVM.RelayCommands;

namespace Dental.CAD.ViewModels
{
    public class ExportMessageDialogViewModel : MVVM.ViewModelBase
    {
        private readonly ExportMessageDialog? _dlg;
        public readonly MVVM_ManagedProperties.UIPropertyC<string> ProjectPath;

        /// <summary>
        /// With no dialog, the button command does nothing.
        /// </summary>
        public ExportMessageDialogViewModel() : this(null, null)
        { }

        public ExportMessageDialogViewModel(ExportMessageDialog? dlg, string? projectPath)
        {
            _dlg = dlg;

            ProjectPath = new MVVM_ManagedProperties.UIPropertyC<string>(UID(), projectPath ?? string.Empty, false);
            ButtonCommand = new MVVM_Command.RelayCommand<string>(RCCA(), null, ExecuteButtonCommand);
        }

        public MVVM_Command.IRelayCommand ButtonCommand { get; }

        /// <summary>
        /// Null or unparsable parameter text becomes Cancel. The result is set before Hide so it is
        /// ready when the dialog closes.
        /// </summary>
        private void ExecuteButtonCommand(string? result)
        {
            if (null == _dlg)
                return;
            _dlg.Result = result.AsEnum<ExportMessageDialog.EResult>()
                .GetValueOrDefault(ExportMessageDialog.EResult.Cancel);
            _dlg.Hide();
        }
    }
}
