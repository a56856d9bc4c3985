using Dental.Utils.Controls;

namespace Dental.CAD
{
	/// <summary>
	/// Abstract Page for Demo.
	/// </summary>
	public abstract class DemoPageT : TypedPage<ViewModels.DemoPageViewModel> {

        /// <summary>
        /// Requests a new DemoPageViewModel for each page instance.
        /// </summary>
        protected override bool ConstructNewVM => true;

        protected DemoPageT()
        {
        }
    }
}
