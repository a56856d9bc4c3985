/*
 * Gives a tooth's number a 2-unit border on sides that depend on which range its number falls in.
 * A null tooth or NumberHasBorder false gives zero thickness.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Converters
{
    public class ToothNumberToBorderConverter : OneWayConverter<Tooth, Thickness>
    {
        private const double BorderWidth = 2;

        public override Thickness SetImpl(Tooth value, object parameter)
        {
            if (value == null || !value.NumberHasBorder)
            {
                return new Thickness();
            }

            int number = value.Number;

            double w1 = number is (>= 11 and <= 18) or (>= 41 and <= 48) ? BorderWidth : 0;
            double w2 = number is >= 21 and <= 38 ? BorderWidth : 0;
            double h1 = number is >= 11 and <= 28 ? BorderWidth : 0;
            double h2 = number is >= 31 and <= 48 ? BorderWidth : 0;
            
            // The arguments are left, top, right, bottom. For example, 15 gives right and bottom,
            // 25 gives left and bottom, 35 gives left and top, and 45 gives right and top.
            return new Thickness(w2, h2, w1, h1);
        }
    }
}
