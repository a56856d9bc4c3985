// Stand-in for CommunityToolkit.WinUI.UI.Controls.DataGrid (not served): a plain control that keeps
// its columns, items and selection and offers the events the code subscribes to. It draws no rows,
// so no user edits or header clicks raise them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class DataGrid : Control
    {
        public IEnumerable ItemsSource { get; set; }

        public bool AutoGenerateColumns { get; set; } = true;

        /// <summary>Turns on the Sorting event on header clicks.</summary>
        public bool CanUserSortColumns { get; set; }

        public ObservableCollection<DataGridColumn> Columns { get; } = new();

        /// <summary>The selected items; adding or removing one selects or deselects it.</summary>
        public IList SelectedItems { get; } = new List<object>();

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;

        public event EventHandler<DataGridCellEditEndedEventArgs> CellEditEnded;

        /// <summary>Raised when a sortable column's header is clicked.</summary>
        public event EventHandler<DataGridColumnEventArgs> Sorting;
    }

    public class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        public object Tag { get; set; }

        /// <summary>The arrow shown in the header; null shows none.</summary>
        public DataGridSortDirection? SortDirection { get; set; }
    }

    /// <summary>A column whose cells show the CellTemplate.</summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    public enum DataGridSortDirection
    {
        Ascending,
        Descending
    }

    public class DataGridColumnEventArgs : EventArgs
    {
        public DataGridColumnEventArgs(DataGridColumn column)
        {
            Column = column;
        }

        public DataGridColumn Column { get; }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs
    {
    }

    public class DataGridCellEditEndedEventArgs : EventArgs
    {
    }
}
