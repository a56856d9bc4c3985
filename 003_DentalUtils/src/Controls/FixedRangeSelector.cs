using CommunityToolkit.WinUI.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// The range selector inside the AdvancedRangeSlider template (part "TheSlider"), kept as its
    /// own type so the template can name it.
    /// </summary>
    public class FixedRangeSelector : RangeSelector
    {
    }
}
