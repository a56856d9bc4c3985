/*
 * Turns bound values into percent text and brushes for XAML bindings. A numeric reliability score
 * becomes a green, amber or red brush, a fitting category becomes a brush taken from app
 * resources, and a selection flag becomes a highlight or a transparent background. Each converter
 * derives from OneWayConverter and supplies SetImpl.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Converters;
using Dental.Utils.MVVM;
using Dental.VisLib.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD {
    #region Percentage & Percent Converters

    internal class PercentageValueConverter: OneWayConverter<object, string> {
        /// <summary>
        /// N0 rounds a numeric value to no decimals and appends a literal percent sign, so 87.6
        /// shows as "88%"; the value must already be on a 0–100 scale.
        /// </summary>
        public override string SetImpl(object value, object parameter) => $"{value:N0}%";
    }

    internal class PercentValueConverter: OneWayConverter<object, string> {
        /// <summary>
        /// P0 multiplies by 100 and uses the culture's percent pattern, so 0.876 shows as about 88
        /// percent.
        /// </summary>
        public override string SetImpl(object value, object parameter) => $"{value:P0}";
    }

    #endregion

    #region Color Converters

    internal class ReliabilityToColorConverter: OneWayConverter<object, SolidColorBrush> {
        public override SolidColorBrush SetImpl(object value, object parameter) {
            try {
                // Formatting the value to text before parsing lets both numbers and numeric
                // strings through; null or non-numeric text falls to black.
                if (!float.TryParse($"{value}", out var number))
                    return new SolidColorBrush(Colors.Black);
                else {
                    // Thresholds run top-down: 95 gives green, 75 gives amber, 69.9 gives red.
                    if (number >= 90)
                        return new SolidColorBrush(Colors.Green);
                    else if (number >= 70)
                        return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 204, 163, 0));
                    else
                        return new SolidColorBrush(Colors.Red);
                }
            }
            catch {
                // Any exception during conversion also yields black, matching the unparsable case.
                return new SolidColorBrush(Colors.Black);
            }
        }
    }

    public class FittingCategoryToColorConverter: OneWayConverter<TeethMasterModel.Category, SolidColorBrush> {
        public override SolidColorBrush SetImpl(TeethMasterModel.Category value, object parameter) {
            var brush = new SolidColorBrush();
            var resources = AsyncTasks.GetResources();

            switch (value) {
                case TeethMasterModel.Category.NotSuitable:
                    // The "as" cast yields null when the resource is not a SolidColorBrush.
                    brush = resources["FittingScoreNotSuitableBrush"] as SolidColorBrush;
                    break;

                case TeethMasterModel.Category.AlmostSuitable:
                    brush = resources["FittingScoreAlmostSuitableBrush"] as SolidColorBrush;
                    break;

                case TeethMasterModel.Category.Suitable:
                    brush = resources["FittingScoreSuitableBrush"] as SolidColorBrush;
                    break;

                case TeethMasterModel.Category.NoInformation:
                    brush = resources["FittingNoInformationBrush"] as SolidColorBrush;
                    break;

                default:
                    // Category values outside the four named ones get a plain foreground-like
                    // brush: black in the light theme, white otherwise.
                    brush = new SolidColorBrush(Themer.Instance.GetAppTheme() == ElementTheme.Light ? Colors.Black : Colors.White);
                    break;
            }
            return brush;
        }
    }
    public class BoolToTeethmasterBackgroundColorConverter: OneWayConverter<bool, SolidColorBrush> {
        public override SolidColorBrush SetImpl(bool value, object parameter) {
            var resources = AsyncTasks.GetResources();
            // False returns transparent so the underlying background shows through.
            return value ? resources["SelectedTeethmasterBackgroundBrush"] as SolidColorBrush : new SolidColorBrush(Colors.Transparent);
        }
    }
    #endregion
}
