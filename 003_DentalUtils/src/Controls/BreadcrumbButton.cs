/*
 * Adds three dependency properties to a button so that a breadcrumb style can bind to its icon
 * path, whether the step has run and whether it is current. Each CLR property only wraps GetValue
 * and SetValue, so bindings and styles that set the dependency property directly bypass the
 * wrapper.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls;

/// <summary>
/// Button of one breadcrumb step: its icon, whether the step has run and whether it is the current
/// one.
/// </summary>
public partial class BreadcrumbButton : Button
{
    public string IconPath
    {
        get => (string)GetValue(IconPathProperty);
        set => SetValue(IconPathProperty, value);
    }
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register(nameof(IconPath), typeof(string), typeof(BreadcrumbButton), new PropertyMetadata(string.Empty));

    public bool Executed
    {
        get => (bool)GetValue(ExecutedProperty);
        set => SetValue(ExecutedProperty, value);
    }
    /// <summary>
    /// Both step flags default to false.
    /// </summary>
    public static readonly DependencyProperty ExecutedProperty = DependencyProperty.Register(nameof(Executed), typeof(bool), typeof(BreadcrumbButton), new PropertyMetadata(false));

    public bool IsCurrentStep
    {
        get => (bool)GetValue(IsCurrentStepProperty);
        set => SetValue(IsCurrentStepProperty, value);
    }
    public static readonly DependencyProperty IsCurrentStepProperty = DependencyProperty.Register(nameof(IsCurrentStep), typeof(bool), typeof(BreadcrumbButton), new PropertyMetadata(false));
}
