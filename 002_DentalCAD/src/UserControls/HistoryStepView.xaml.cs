/*
 * Gives history step views a non-generic abstract base typed to StepHistoryItem.
 */
using Dental.CAD.History;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls
{
    public abstract class HistoryStepViewT : TypedUserControl<StepHistoryItem>
    {
        protected HistoryStepViewT() : base(false, false) { }
    }
}
