/*
 * Declares a user control bound to ToolViewModelBase; the abstract class fixes TypedUserControl's
 * type argument so the sealed widget derives from a non-generic base.
 */
#pragma warning disable CS8305 // Type is for evaluation purposes only and is subject to change or removal in future updates.
#pragma warning disable CS1591 // Ignore missing doc comments

using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.UserControls;

public abstract class ToolViewModelWidgetT : TypedUserControl<ToolViewModelBase>
{
    protected ToolViewModelWidgetT() : base(false, false) { }
}

public sealed partial class ToolViewModelWidget : ToolViewModelWidgetT
{
    /// <summary>
    /// Routes the base class's component setup to InitializeComponent.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
