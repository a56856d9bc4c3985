using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.WinUI.UI.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Custom data grid control.
    /// </summary>
    public class XDataGrid : DataGrid
    {

    }
}
