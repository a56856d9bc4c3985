/*
 * Routes the XAML-generated component setup through the project-list base control's initialization
 * override.
 */
namespace Dental.CAD.UserControls;

public sealed partial class ProjectListUserControl : ProjectListUserControlT
{
    public ProjectListUserControl()
    {
    }

    protected override void InitComponents() => InitializeComponent();
}
