using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls;

/// <summary>
/// Three-state IsChecked for a CheckBox that follows the box both ways: null is the undecided
/// state.
/// </summary>
public class NullableCheckbox
{
    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool?), typeof(NullableCheckbox),
        new PropertyMetadata(null, (o, args) =>
        {
            if (o is not CheckBox box) return;
            if (!box.IsThreeState)
            {
                box.IsThreeState = true;
                box.Click += (_, _) => SetIsChecked(box, box.IsChecked);
            }
            box.IsChecked = (bool?)args.NewValue;
        }));

    public static bool? GetIsChecked(DependencyObject o) => (bool?)o.GetValue(IsCheckedProperty);

    public static void SetIsChecked(DependencyObject o, bool? value) => o.SetValue(IsCheckedProperty, value);
}
