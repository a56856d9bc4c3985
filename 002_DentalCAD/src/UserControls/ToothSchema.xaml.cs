/*
 * Connects the ToothSchema XAML markup to its ToothSchemaT base by overriding InitComponents to
 * run the markup's InitializeComponent.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.RelayCommands;

using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils;
using Microsoft.UI.Xaml;

namespace Dental.CAD.UserControls
{
    public sealed partial class ToothSchema : ToothSchemaT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
