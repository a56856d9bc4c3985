/*
 * Defines a dialog control typed to MultichoiceDialogVM; through IContentBoxControl it exposes the
 * view model's Entity as its content box model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml.Markup;

namespace Dental.Utils.UserControls;

/// <summary>
/// Closes TypedUserControl over MultichoiceDialogVM, passing false for both base constructor
/// arguments.
/// </summary>
public abstract class MultichoiceDialogT : TypedUserControl<MultichoiceDialogVM> { protected MultichoiceDialogT() : base(false, false) {} }

public sealed partial class MultichoiceDialog : MultichoiceDialogT, IContentBoxControl
{
    public ContentBoxViewModelBase Model => this.Data.Entity;

    /// <summary>
    /// Routes the base class's initialization hook to the generated InitializeComponent.
    /// </summary>
    protected override void InitComponents() => this.InitializeComponent();
}
