/*
 * Connects this control's XAML markup to its base class's component-initialization hook.
 */
namespace Dental.Utils.Controls;

public sealed partial class AngleArrowUI : AngleArrowUIT
{
    protected override void InitComponents()
    {
        // Builds the elements declared in the paired XAML file.
        InitializeComponent();
    }

}
