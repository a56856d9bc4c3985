/*
 * Walks up the visual tree, starting at the object itself, and returns the first element of type
 * T, or null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

public static class DependencyObjectExtensions
{
    public static T? GetVisualParent<T>(this DependencyObject @this)
      where T : DependencyObject {

        while (@this != default(DependencyObject) && !(@this is T))
        {
            @this = VisualTreeHelper.GetParent(@this);
        }
        return @this as T;
    }
}
