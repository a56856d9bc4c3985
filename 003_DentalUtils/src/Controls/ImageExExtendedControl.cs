/*
 * Extends the ImageEx image control with an Initials string, shown upper-cased in the template's
 * TbInitials text block; each Initials change reruns OnApplyTemplate to refresh it.
 */
using ImageEx;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls;

[TemplatePart(Name = "TbInitials", Type = typeof(TextBlock))]
public class ImageExExtendedControl : ImageEx.ImageEx
{
    public static readonly DependencyProperty InitialsProperty =
        DependencyProperty.Register(
            "Initials",
            typeof(string),
            typeof(ImageExExtendedControl),
            new PropertyMetadata(null, InitialsChangedCallBack));

    private TextBlock _tbInitials;

    public ImageExExtendedControl()
    {
        // Makes the control use the default style keyed on this type, whose template must hold
        // TbInitials.
        DefaultStyleKey = typeof(ImageExExtendedControl);
    }

    private static void InitialsChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ImageExExtendedControl)?.OnApplyTemplate();
    }
    
    public string Initials
    {
        get => (string)GetValue(InitialsProperty);
        set => SetValue(InitialsProperty, value);
    }
    
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _tbInitials = GetTemplateChild("TbInitials") as TextBlock;
        // Before the template is applied the part is null; setting Initials to null leaves the old
        // text shown.
        if (_tbInitials != null && Initials != null)
        {
            _tbInitials.Text = Initials.ToUpper();
        }
    }
}
