/*
 * Abstract page base bound to HistorySelectionViewModel, setting both view-model navigation flags
 * on construction.
 */
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD;

public abstract class HistorySelectionPageT : TypedPage<HistorySelectionViewModel>
{
    protected HistorySelectionPageT() : base(false, false)
    {
        NavigateToParameterVM = true;
        NavigateToNewVM = true;
    }
}
