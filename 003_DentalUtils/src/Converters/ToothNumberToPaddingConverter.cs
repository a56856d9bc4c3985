/*
 * Gives a tooth's number 2 units of horizontal padding chosen by its number range. A null tooth or
 * NumberHasBorder false gives zero padding.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Converters
{
    public class ToothNumberToPaddingConverter : OneWayConverter<Tooth, Thickness>
    {
        private const double BorderWidth = 2;

        public override Thickness SetImpl(Tooth value, object parameter)
        {
            if (value == null || !value.NumberHasBorder)
            {
                return new Thickness();
            }

            int number = value.Number;
            
            double w = number is (>= 11 and <= 28) or (>= 41 and <= 48) ? BorderWidth : 0;
            double h1 = number is >= 21 and <= 38 ? BorderWidth : 0;
            
            // Top and bottom are always zero. For example, 15 gives right only, 25 gives left and
            // right, 35 gives left only, and 45 gives right only.
            return new Thickness(h1, 0, w, 0);
        }
    }
}
