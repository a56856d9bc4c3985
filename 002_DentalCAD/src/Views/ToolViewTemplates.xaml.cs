using Microsoft.UI.Xaml;

namespace Dental.CAD.Views;

/// <summary>
/// The tool views' templates that TypeTemplateSelector finds by view model type.
/// </summary>
public sealed partial class ToolViewTemplates : ResourceDictionary
{
    public ToolViewTemplates() => InitializeComponent();
}
