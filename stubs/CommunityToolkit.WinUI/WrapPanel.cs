// Stand-in for CommunityToolkit.WinUI.Controls.WrapPanel (not served): lays its children out left to
// right and starts a new row where the next child would pass the available width.
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls
{
    /// <summary>
    /// Wraps children only left to right, with no spacing or padding; the toolkit's WrapPanel also
    /// has Orientation, HorizontalSpacing, VerticalSpacing and Padding, which this stub lacks.
    /// </summary>
    public class WrapPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double x = 0, rowHeight = 0, width = 0, height = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                Size s = child.DesiredSize;
                if (x > 0 && x + s.Width > availableSize.Width)
                {
                    height += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                x += s.Width;
                rowHeight = Math.Max(rowHeight, s.Height);
                width = Math.Max(width, x);
            }
            return new Size(width, height + rowHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, rowHeight = 0;
            foreach (UIElement child in Children)
            {
                Size s = child.DesiredSize;
                if (x > 0 && x + s.Width > finalSize.Width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                child.Arrange(new Rect(x, y, s.Width, s.Height));
                x += s.Width;
                rowHeight = Math.Max(rowHeight, s.Height);
            }
            return finalSize;
        }
    }
}
