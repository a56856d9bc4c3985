/*
 * Declares a data grid type that adds nothing to XDataGrid; its constructor is empty.
 */
using System.Dynamic;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Input;

namespace Dental.Utils.Controls;

public class SortableDataGrid : XDataGrid
{
    public SortableDataGrid()
    {
    }
}
