/*
 * Holds the column and row spans that VariableGrid applies to each item's container.
 */
using Dental.Manager.ViewModels;

namespace Dental.Utils.Controls
{
    public class VariableGridModel : ViewModelWithHelp, IVariableGridModel
    {
        public int ColumnSpan { get; set; }

        public int RowSpan { get; set; }
    }
}
