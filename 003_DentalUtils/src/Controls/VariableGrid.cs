using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.Utils.MVVM;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// VariableGrid is a grid control that can render child items using different row and column sizes, based on a construct called VariableModel.
    /// </summary>
    public class VariableGrid : GridView
    {
        /// <summary>
        /// Items implementing IVariableGridModel get their spans applied to the container before
        /// the base preparation runs; other items keep default sizing.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (item is IVariableGridModel variableModel)
            {
                var listViewItem = element as GridViewItem;
                if (listViewItem != null)
                {
                    // The spans only take effect when the panel is a VariableSizedWrapGrid.
                    VariableSizedWrapGrid.SetColumnSpan(listViewItem, variableModel.ColumnSpan);
                    VariableSizedWrapGrid.SetRowSpan(listViewItem, variableModel.RowSpan);
                }
            }

            base.PrepareContainerForItemOverride(element, item);
        }
    }
}
