/*
 * Abstract page base typed to DemoSelectionViewModel; its constructor passes false to the base and
 * sets both navigation flags true.
 */
using Dental.Utils.Controls;
using Dental.CAD.ViewModels;

namespace Dental.CAD
{
    public abstract class DemoSelectionPageT : AsyncInitTypedPage<DemoSelectionViewModel>
    {
        protected DemoSelectionPageT() : base(false)
        {
            NavigateToParameterVM = true;
            NavigateToNewVM = true;
        }
    }
}
