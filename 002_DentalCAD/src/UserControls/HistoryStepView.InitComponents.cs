/*
 * Routes the InitComponents override to the XAML-generated InitializeComponent, so the markup's
 * elements load when it runs, and declares an abstract control base typed to ToolHistoryItem.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD.UserControls;

public sealed partial class HistoryStepView : HistoryStepViewT {
	protected override void InitComponents() => InitializeComponent();
}

public abstract class HistoryToolViewT : Utils.Controls.TypedUserControl<History.ToolHistoryItem> {
	protected HistoryToolViewT() : base(false, false) { }
}
