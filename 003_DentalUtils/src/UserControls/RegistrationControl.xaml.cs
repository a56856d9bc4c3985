/*
 * WinUI user control whose only code loads its XAML from the InitComponents override of its base
 * class.
 */
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.UserControls;

public sealed partial class RegistrationControl : RegistrationControlT
{
    #region BindingHelper - Helper & Reset

    protected override void InitComponents()
    {
        // This generated method loads the control's XAML markup.
        InitializeComponent();
    }

    #endregion

}

//end of file
