/*
 * Supplies the filter item control's constructor and its InitComponents override, which loads the
 * control's XAML markup through the generated InitializeComponent call.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Dental.CAD.UserControls
{
    public sealed partial class FilterItemControl : FilterItemControlT
    {
        public FilterItemControl()
        {
        }

        /// <summary>
        /// Hooks XAML loading into the base class's component-initialization step.
        /// </summary>
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
