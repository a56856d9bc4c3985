using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Controls;
using Windows.Foundation;
using Dental.CAD.ViewModels.Expands;

namespace Dental.CAD
{
    namespace Views
    {
        namespace Expands
        {
            /// <summary>
            /// Non-generic base so the XAML root can name a concrete type.
            /// </summary>
            public abstract class OffsetExpandViewT : TypedUserControl<OffsetExpand>
            { protected OffsetExpandViewT() : base(init: false, initOnSwitch: false) { } }

            /// <summary>
            /// Offset expand side control. 
            /// </summary>
            public sealed partial class OffsetExpandView : OffsetExpandViewT
            {
                /// <summary>
                /// Loads the generated XAML tree; the base class calls this.
                /// </summary>
                protected override void InitComponents() => InitializeComponent();
            }
        }
    }
}
