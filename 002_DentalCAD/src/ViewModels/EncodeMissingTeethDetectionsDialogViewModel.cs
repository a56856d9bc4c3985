/*
 * Backs the missing-teeth-detection dialog: it lists the given teeth and turns the string
 * parameter of a pressed button into the dialog's result before hiding it.
 */
using System.Collections.ObjectModel;
using Dental.CAD.UserControls;
using MVVM = Dental.Utils.MVVM;
using MVVM_Command = Dental.Utils.MVVM.RelayCommands;
using Dental.Utils;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels
{
    public class EncodeMissingTeethDetectionsDialogViewModel : MVVM.ViewModelBase
    {
        private readonly EncodeMissingTeethDetectiosMessageDialog? _dlg;
        public readonly ObservableCollection<Tooth> Teeth = new ObservableCollection<Tooth>();

        /// <summary>
        /// With no dialog, the button command does nothing.
        /// </summary>
        public EncodeMissingTeethDetectionsDialogViewModel() : this(null, null)
        { }

        public EncodeMissingTeethDetectionsDialogViewModel(EncodeMissingTeethDetectiosMessageDialog? dlg, IEnumerable<Tooth>? teeth)
        {
            _dlg = dlg;
            Teeth.UIAddRange(teeth);
            ButtonCmd = new MVVM_Command.RelayCommand<string>(RCCA(), null, ExecuteButtonCommand);
        }

        public MVVM_Command.IRelayCommand ButtonCmd { get; }

        /// <summary>
        /// The parameter is parsed as EResult; null or unparsable text becomes Cancel. The result
        /// is set before Hide, so it is ready when the dialog closes.
        /// </summary>
        private void ExecuteButtonCommand(string? result)
        {
            if (null == _dlg)
                return;
            _dlg.Result = result.AsEnum<EncodeMissingTeethDetectiosMessageDialog.EResult>()
                .GetValueOrDefault(EncodeMissingTeethDetectiosMessageDialog.EResult.Cancel);
            _dlg.Hide();
        }
    }
}
