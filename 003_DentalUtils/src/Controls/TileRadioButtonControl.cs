/*
 * A RadioButton subclass that exposes a brush and an integer as dependency properties, so its
 * template can bind to them, and whose constructor makes the default style lookup use this type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

public class TileRadioButtonControl : RadioButton
{
    public TileRadioButtonControl()
    {
        DefaultStyleKey = typeof(TileRadioButtonControl);
    }

    /// <summary>
    /// Registered with null metadata, so TileColor reads as null until it is set.
    /// </summary>
    public static readonly DependencyProperty TileColorProperty =
        DependencyProperty.Register("TileColor", typeof(Brush), typeof(TileRadioButtonControl), null);

    /// <summary>
    /// An instance that never sets TileCount reports 8.
    /// </summary>
    public static readonly DependencyProperty TileCountProperty =
        DependencyProperty.Register("TileCount", typeof(int), typeof(TileRadioButtonControl), new PropertyMetadata(8));

    public Brush TileColor
    {
        set { SetValue(TileColorProperty, value); }
        get { return (Brush)GetValue(TileColorProperty); }
    }

    /// <summary>
    /// Length of the pie in terms of 1/8th of the circle
    /// </summary>
    public int TileCount {
        set { SetValue(TileCountProperty, value); }
        get { return (int) GetValue(TileCountProperty); }
    }
}
