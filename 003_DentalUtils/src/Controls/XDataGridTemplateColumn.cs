using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.WinUI.UI.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Custom data grid template control.
    /// </summary>
    public class XDataGridTemplateColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// Exists so the column can be named by this type in XAML.
        /// </summary>
        public XDataGridTemplateColumn()
            : base()
        {

        }
    }
}
