/*
 * Parameters user control whose only code overrides the base InitComponents hook to load its XAML
 * layout.
 */
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using Dental.Utils.WorkTypes.Json;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;


using Windows.Foundation;
using Windows.Foundation.Collections;


namespace Dental.Utils.UserControls;

public sealed partial class ParametersControl : ParametersControlT
{

    protected override void InitComponents()
    {
        // Generated from the paired XAML markup; builds the visual tree.
        InitializeComponent();
    }
}
