using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.WinUI.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Custom wrap panel control.
    /// </summary>
    public class XWrapPanel : CommunityToolkit.WinUI.Controls.WrapPanel
    {

    }
}
