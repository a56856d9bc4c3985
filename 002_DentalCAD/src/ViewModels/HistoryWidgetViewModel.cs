/*
 * Shows the shared history list as a tab. It builds a live filtered view over
 * HistoryManager.Instance.History and offers commands for help, for emptying, and for running the
 * action of a selected tool history item.
 */
using D = Dental.Utils;
using VL = Dental.VisLib;
using Dental.CAD.Tools;
using Dental.CAD.History;
using System.Threading.Tasks;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels
{
    public class HistoryWidgetViewModel : BaseClasses.TabViewModelBase
    {
        public readonly FilteredObservableCollection<HistoryItem> FilteredHistory;

        public HistoryWidgetViewModel(MainViewModel root)
            : base(root, null, null)
        {
            HelpCommand = new AsyncRelayCommand(HelpCommandRCCA, null, () => Help.OpenHelpAsync("Help_History"));

            // Hidden items stay listed only when they are StepHistoryItem with CanReturn true.
            // Because && binds tighter than ||, a hidden item of any other type is dropped. The
            // filter reads IsHidden and CanReturn, and both are passed as itemProperties.
            FilteredHistory = new (
                new FilteredObservableCollection<HistoryItem>.CtorArgs(
                    filter: item => !item.IsHidden.Value || item.CanReturn.Value && item is StepHistoryItem,
                    itemProperties: new Func<HistoryItem, IProperty>[] { item => item.IsHidden, item => item.CanReturn }),
                this,
                HistoryManager.Instance.History);

            TabTooltipKey.Set("Tab_History_Tooltip");

            EmptyCmd = new RelayCommand(RCCA(), null, () =>
            {
            });

            // Goback cmd
            SelectCmd = new AsyncRelayCommand<ToolHistoryItem>(RCCA(), null, item => item?.ActionImplAsync() ?? Task.CompletedTask);
        }

        public override bool Focusable => false;

        /// <summary>
        /// Command to empty the ojects
        /// </summary>
        public IRelayCommand EmptyCmd { get; }
        /// <summary>
        /// When the command parameter is null, the command completes at once without running any
        /// item action.
        /// </summary>
        public IRelayCommand SelectCmd { get; }
    }
}
