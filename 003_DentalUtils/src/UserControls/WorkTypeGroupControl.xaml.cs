/*
 * Supplies the InitComponents override by calling the XAML-generated InitializeComponent for this
 * control.
 */
#nullable enable
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.UserControls
{
    public sealed partial class WorkTypeGroupControl : WorkTypeGroupControlT
    {
        protected override void InitComponents()
        {
            // Generated from the matching XAML file into the other half of this partial class.
            InitializeComponent();
        }
    }
}
