// Stand-in for CommunityToolkit.WinUI.Controls.RangeSelector (not served): a plain control that
// keeps its bounds and its selected range. It draws no thumbs, so no drag raises ValueChanged.
using System;
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.Controls
{
    public class RangeSelector : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; } = 1;

        /// <summary>The lower end of the selected range.</summary>
        public double RangeMin { get; set; }

        /// <summary>The upper end of the selected range.</summary>
        public double RangeMax { get; set; } = 1;

        /// <summary>Raised when the user moves a thumb.</summary>
        public event EventHandler<EventArgs> ValueChanged;
    }
}
