/*
 * Abstract page base typed to ModuleSelectionViewModel through AsyncInitTypedPage, which returns
 * true for ConstructNewVM and passes false to the base constructor.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD
{
    public abstract class ModuleSelectionPageT : AsyncInitTypedPage<ModuleSelectionViewModel>
    {
        protected override bool ConstructNewVM => true;

        protected ModuleSelectionPageT() : base(false)
        {
        }
    }
}
