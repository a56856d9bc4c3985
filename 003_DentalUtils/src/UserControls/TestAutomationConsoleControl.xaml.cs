/*
 * Routes the base class's component-initialization hook to the XAML-generated InitializeComponent.
 */
namespace Dental.Utils.UserControls;

public sealed partial class TestAutomationConsole : TestAutomationConsoleT
{
	protected override void InitComponents()
	{
		this.InitializeComponent();
	}
}
