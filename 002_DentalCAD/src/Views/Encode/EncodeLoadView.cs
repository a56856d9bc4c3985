/*
 * Sets up the encode-load view, typed to EncodeLoadViewModel through an abstract generic base that
 * passes false for both base constructor flags.
 */
using Dental.CAD.ViewModels.Encode;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.Encode
{
    public abstract class EncodeLoadViewT : Dental.Utils.Controls.TypedUserControl<EncodeLoadViewModel>
    {
        protected EncodeLoadViewT()
            : base(false, false)
        {
        }
    }
}

namespace Dental.CAD.Views.Encode
{
    public sealed partial class EncodeLoadView : EncodeLoadViewT
    {
        public EncodeLoadView()
        {
        }

        /// <summary>
        /// Setup runs through this base override hook, not the empty constructor, and goes to the
        /// generated InitializeComponent.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
