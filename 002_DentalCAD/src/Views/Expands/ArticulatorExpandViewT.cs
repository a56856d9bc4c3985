/*
 * Abstract base for views bound to the ArticulatorExpand view model, fixing how the typed control
 * base is constructed.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Expands
{
#pragma warning disable CS1591

    public abstract class ArticulatorExpandViewT : TypedUserControl<ArticulatorExpand>
    {
        /// <summary>
        /// Both base flags are always false, and subclasses cannot pass other values through this
        /// constructor.
        /// </summary>
        protected ArticulatorExpandViewT() : base(init: false, initOnSwitch: false)
        {
        }

    }
    #pragma warning restore CS1591

}
