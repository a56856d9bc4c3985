/*
 * Base for 2D overlays drawn onto a D3DApp. The constructor registers the widget with its target,
 * subclasses implement Display, and DisposeAsync completes at once unless overridden. The static
 * constructor reads tooltip theme values once. Font size, border thickness and padding fall back
 * to defaults, while the three brushes are read without one. DrawTooltip measures the text, grows
 * the box by padding and border, aligns it to a point, clamps it into the target, then fills it,
 * outlines it and writes the text.
 */
using System.Drawing;
using System.Numerics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Vortice.Mathematics;
using Dental.Utils.Core;
using static Vortice.DirectWrite.TextAlignment;
using static Vortice.DirectWrite.ParagraphAlignment;
using static Vortice.DirectWrite.FontStyle;
using static Vortice.DirectWrite.WordWrapping;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.VisLibPP.Application3D;

namespace Dental.VisLibPP.Widget;

public abstract class WidgetBase : Dental.Utils.Core.IAsyncDisposable
{
    public const string FontFamily = "Calibri";
    public static readonly float TooltipFontSize;
    public static readonly Vector4 TooltipBorderThickness;
    public static readonly Vector4 TooltipBorderPadding;
    public static readonly Color4 TooltipForeground;
    public static readonly Color4 TooltipBackground;
    public static readonly Color4 TooltipBorder;

    static WidgetBase()
    {
        // Falls back to 14 when the theme resource is absent.
        TooltipFontSize = Resources.GetResourceOrNull<double>("ToolTipContentThemeFontSize") is double tooltipFontSize ? (float)tooltipFontSize : 14;
        Thickness borderThickness = Resources.GetResourceOrNull<Thickness>("ToolTipBorderThemeThickness") is Thickness bt ? bt : new Thickness(1);
        TooltipBorderThickness = new Vector4((float)borderThickness.Left, (float)borderThickness.Top, (float)borderThickness.Right, (float)borderThickness.Bottom);
        Thickness borderPadding = Resources.GetResourceOrNull<Thickness>("ToolTipBorderThemePadding") is Thickness bp ? bp : new Thickness(8, 5, 8, 7);
        TooltipBorderPadding = new Vector4((float)borderPadding.Left, (float)borderPadding.Top, (float)borderPadding.Right, (float)borderPadding.Bottom);
        var foreground = Resources.GetResource<SolidColorBrush>("ToolTipForeground");
        // Byte channels of the brush colour are scaled to the 0..1 range Color4 uses, alpha
        // included.
        TooltipForeground = new Color4(foreground.Color.R / 255f, foreground.Color.G / 255f, foreground.Color.B / 255f, foreground.Color.A / 255f);
        var background = Resources.GetResource<SolidColorBrush>("ToolTipBackground");
        TooltipBackground = new Color4(background.Color.R / 255f, background.Color.G / 255f, background.Color.B / 255f, background.Color.A / 255f);
        var border = Resources.GetResource<SolidColorBrush>("ToolTipBorderBrush");
        TooltipBorder = new Color4(border.Color.R / 255f, border.Color.G / 255f, border.Color.B / 255f, border.Color.A / 255f);
    }

    private readonly AsyncEventHandler<object> _onDisposingAsync = new();
    private bool _isVisible = true;

    protected RectangleF Bounds;
    protected D3DApp Target;

    protected WidgetBase(D3DApp target)
    {
        Target = target;
        // Register runs before the derived constructor body, so the derived widget's own fields
        // are still unassigned at this point.
        Target.Register(this);
    }

    public RectangleF ExtBounds { get { return Bounds; } set { Bounds = value; } }
    public bool IsVisible { get => _isVisible; set { _isVisible = value; } }
    public AsyncEventHandler<object> OnDisposingAsync => _onDisposingAsync;
    public abstract void Display();

    public virtual Task DisposeAsync()
    {
        return Task.CompletedTask;
    }

    public static void DrawTooltip(D3DApp target, string text, AlignmentX hor, AlignmentY ver, Vector2 pos)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        var device = target.Device;
        RectangleF measured = device.MeasureText(text, FontFamily, TooltipFontSize, target.DPIScale);
        // Example: measured text of 100×20 with the default border 1 and padding (8, 5, 8, 7)
        // gives an outline of 118×34.
        RectangleF outline = new(
            measured.X,
            measured.Y,
            measured.Width + TooltipBorderPadding.X + TooltipBorderThickness.X + TooltipBorderPadding.Z + TooltipBorderThickness.Z,
            measured.Height + TooltipBorderPadding.Y + TooltipBorderThickness.Y + TooltipBorderPadding.W + TooltipBorderThickness.W
            );
        // Center offsets by half the size and Left or Top by zero. Every other alignment offsets
        // by the full size, which puts pos at the right or bottom edge.
        double halfWidthLeft = hor switch { AlignmentX.Center => outline.Width / 2, AlignmentX.Left => 0, _ => outline.Width };
        double halfWidthTop = ver switch { AlignmentY.Center => outline.Height / 2, AlignmentY.Top => 0, _ => outline.Height };
        // Truncating and then adding or subtracting 0.5 puts the edges on half-pixel coordinates.
        RectangleF drawArea = new((int)(pos.X - halfWidthLeft) - 0.5f, (int)(pos.Y - halfWidthTop) + 0.5f, outline.Width, outline.Height);
        // Left and top are clamped first and right and bottom second. A tooltip larger than the
        // target therefore ends up aligned to the right or bottom edge.
        if (drawArea.X < 0)
        {
            drawArea.X = 0.5f;
        }
        if (drawArea.Y < 0)
        {
            drawArea.Y = 0.5f;
        }
        var width = target.Width;
        if (drawArea.Right >= width)
        {
            drawArea.X = width - 0.5f - drawArea.Width;
        }
        var height = target.Height;
        if (drawArea.Bottom >= height)
        {
            drawArea.Y = height - 0.5f - drawArea.Height;
        }
        // The text box is inset by the left and top padding plus border and is one pixel larger
        // than the measured text.
        RectangleF textRect = new(
            drawArea.X + TooltipBorderPadding.X + TooltipBorderThickness.X - 0.5f,
            drawArea.Y + TooltipBorderPadding.Y + TooltipBorderThickness.Y - 0.5f,
            measured.Width + 1,
            measured.Height + 1
            );
        // The draw order of fill, border, then text keeps the border and text on top of the
        // background.
        device.FillRectangle(drawArea, TooltipBackground);
        device.DrawRectangle(drawArea, TooltipBorder);
        device.DrawText(text, FontFamily, TooltipFontSize, target.DPIScale, textRect, TooltipForeground, Leading, Near);
    }
}
