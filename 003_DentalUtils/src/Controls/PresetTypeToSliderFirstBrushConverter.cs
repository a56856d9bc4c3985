/*
 * Chooses a slider brush for a preset type; a parameter of "secondary", in any case, selects the
 * lighter companion color.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.Core.Converters;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.Controls;

public class PresetTypeToSliderFirstBrushConverter : OneWayConverter<ePresetType, Brush> {
    public override Brush? SetImpl(ePresetType value, object? parameter) {
        bool isSecondary = parameter?.ToString()?.Equals("secondary", StringComparison.OrdinalIgnoreCase) ?? false;

        // User presets use Gold or Khaki, and patient presets use Red or Salmon.
        switch (value) {
            case ePresetType.UserPreset:
                return isSecondary ? new SolidColorBrush(Colors.Khaki) : new SolidColorBrush(Colors.Gold);
            case ePresetType.PatientPreset:
                return isSecondary ? new SolidColorBrush(Colors.Salmon) : new SolidColorBrush(Colors.Red);
            default:
                // Other preset types take accent brushes from the application resources; the
                // result is null if the entry is not a SolidColorBrush.
                return isSecondary
                    ? Application.Current.Resources["SystemControlHighlightListAccentLowBrush"] as SolidColorBrush
                    : Application.Current.Resources["SystemControlHighlightAccentBrush"] as SolidColorBrush;
        }
    }
}
