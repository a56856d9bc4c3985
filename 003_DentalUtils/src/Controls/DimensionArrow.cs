/*
 * Builds the geometry of a dimension arrow for XAML binding: from a start point, an end point and
 * a sideways offset it derives the endpoints of a main line, two extension ticks, two three-point
 * arrowheads, and a label position and rotation. Only StartX, StartY, EndX, EndY, Sideshift and
 * Text are plain inputs. All coordinate outputs, the label position and the label angle are wired
 * in the constructor through UIAutoCompute.Get to lambdas over those inputs. They share one frame:
 * the direction d = (cos a, sin a), where a = Atan2(EndY - StartY, EndX - StartX), and the normal
 * n = (-sin a, cos a), along which Sideshift moves the drawn line.
 */
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

/// <summary>
/// Each coordinate is its own double property, so line and polygon points can bind to single
/// values. The class holds no state beyond these property objects and the constants.
/// </summary>
public class DimensionArrow : PropertyChangedBase
{
    /// <summary>
    /// Distances in the same units as the coordinates. Gauge1 and Gauge2 are how far the main line
    /// runs past the start and past the end. TickY is the half-width of an arrowhead across the
    /// line, and TickX is its length along the line.
    /// </summary>
    public const double Gauge1 = 10;
    public const double Gauge2 = 50;
    public const double TickY = 2;
    public const double TickX = 5;

    /// <summary>
    /// Input endpoints of the measured span; their difference sets the angle a used by every
    /// computed value. When start and end coincide, Atan2(0, 0) returns 0, so the frame falls back
    /// to pointing along +X.
    /// </summary>
    public readonly UIPropertyS<double> StartX;

    public readonly UIPropertyS<double> EndX;

    public readonly UIPropertyS<double> StartY;

    public readonly UIPropertyS<double> EndY;

    /// <summary>
    /// Ends of the main line, which lies Sideshift away from the measured points along the normal.
    /// </summary>
    public readonly UIPropertyS<double> Main1X;

    public readonly UIPropertyS<double> Main1Y;

    public readonly UIPropertyS<double> Main2X;

    public readonly UIPropertyS<double> Main2Y;

    /// <summary>
    /// Ends of the extension segment at the start point; the EndTick fields do the same at the end
    /// point.
    /// </summary>
    public readonly UIPropertyS<double> StartTick1X;

    public readonly UIPropertyS<double> StartTick1Y;

    public readonly UIPropertyS<double> StartTick2X;

    public readonly UIPropertyS<double> StartTick2Y;

    public readonly UIPropertyS<double> EndTick1X;

    public readonly UIPropertyS<double> EndTick1Y;

    public readonly UIPropertyS<double> EndTick2X;

    public readonly UIPropertyS<double> EndTick2Y;

    /// <summary>
    /// Arrowhead at the start: points 1 and 2 are barbs, and point 3 is the tip on the shifted main
    /// line.
    /// </summary>
    public readonly UIPropertyS<double> StartArrow1X;

    public readonly UIPropertyS<double> StartArrow1Y;

    public readonly UIPropertyS<double> StartArrow2X;

    public readonly UIPropertyS<double> StartArrow2Y;

    public readonly UIPropertyS<double> StartArrow3X;

    public readonly UIPropertyS<double> StartArrow3Y;
    /// <summary>
    /// Arrowhead at the end, mirrored along the direction so its barbs sit beyond the end point.
    /// </summary>
    public readonly UIPropertyS<double> EndArrow1X;
    public readonly UIPropertyS<double> EndArrow1Y;
    public readonly UIPropertyS<double> EndArrow2X;
    public readonly UIPropertyS<double> EndArrow2Y;
    public readonly UIPropertyS<double> EndArrow3X;
    public readonly UIPropertyS<double> EndArrow3Y;

    public readonly UIPropertyC<string> Text;

    /// <summary>
    /// Label placement stored as a Thickness whose Left and Top carry the X and Y of the point;
    /// Right and Bottom are always 0.
    /// </summary>
    public readonly UIPropertyS<Thickness> LabelPosition;

    /// <summary>
    /// Rotation of the label in degrees, following the direction of the span.
    /// </summary>
    public readonly UIPropertyS<double> LabelAngle;

    /// <summary>
    /// Signed offset along the normal n. For a left-to-right span (a = 0), n is (0, 1), so a
    /// positive value moves the main line toward larger Y.
    /// </summary>
    public readonly UIPropertyS<double> Sideshift;

    public readonly UIPropertyS<bool> ShowMainLine;


    /// <summary>
    /// The source properties are created first because the derived properties pass them to
    /// UIAutoCompute.Get; a readonly field read before its assignment would still be null.
    /// </summary>
    public DimensionArrow()
    {
        Text = new UIPropertyC<string>(UID(nameof(Text)));
        Sideshift = new UIPropertyS<double>(UID(nameof(Sideshift)));
        StartX = new UIPropertyS<double>(UID(nameof(StartX)));
        StartY = new UIPropertyS<double>(UID(nameof(StartY)));
        EndX = new UIPropertyS<double>(UID(nameof(EndX)));
        EndY = new UIPropertyS<double>(UID(nameof(EndY)));

        // Lambda parameters arrive in the order the sources are listed (StartX, EndX, StartY,
        // EndY, Sideshift), so x1 and x2 are the two X values, not a start point. Main1 is start -
        // Gauge1·d + s·n: for start (0,0), end (100,0) and s = 8, it gives (-10, 8).
        Main1X = new UIPropertyS<double>(UID(nameof(Main1X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x1 - Gauge1 * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))) - s * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))
        ));

        Main1Y = new UIPropertyS<double>(UID(nameof(Main1Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y1 - Gauge1 * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))) + s * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))
        ));

        // Main2 is end + Gauge2·d + s·n, so the line overshoots the end by 50 instead of 10; the
        // same example gives (150, 8).
        Main2X = new UIPropertyS<double>(UID(nameof(Main2X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x2 + Gauge2 * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))) - s * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))
        ));

        Main2Y = new UIPropertyS<double>(UID(nameof(Main2Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y2 + Gauge2 * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))) + s * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))
        ));

        // The start tick runs from the start point to start + s·n, and the sign of TickY + s picks
        // which endpoint carries the offset. When it is negative, Tick1 takes the offset and Tick2
        // stays at start: for s = -6 and a = 0, Tick1 is (x1, y1 - 6) and Tick2 is (x1, y1).
        StartTick1X = new UIPropertyS<double>(UID(nameof(StartTick1X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x1 + (TickY + s < 0 ? -s : 0) * Math.Sin(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        StartTick1Y = new UIPropertyS<double>(UID(nameof(StartTick1Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y1 - (TickY + s < 0 ? -s : 0) * Math.Cos(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        // When TickY + s is positive, the offset moves to Tick2 and Tick1 stays on the start
        // point; for s = 8 and a = 0, Tick2 is (x1, y1 + 8).
        StartTick2X = new UIPropertyS<double>(UID(nameof(StartTick2X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x1 - (TickY + s > 0 ? s : 0) * Math.Sin(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        StartTick2Y = new UIPropertyS<double>(UID(nameof(StartTick2Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y1 + (TickY + s > 0 ? s : 0) * Math.Cos(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        // Same two-branch rule as the start tick, applied at the end point.
        EndTick1X = new UIPropertyS<double>(UID(nameof(EndTick1X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x2 + (TickY + s < 0 ? -s : 0) * Math.Sin(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        EndTick1Y = new UIPropertyS<double>(UID(nameof(EndTick1Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y2 - (TickY + s < 0 ? -s : 0) * Math.Cos(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        EndTick2X = new UIPropertyS<double>(UID(nameof(EndTick2X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (x2 - (TickY + s > 0 ? s : 0) * Math.Sin(Math.Atan2(y2 - y1, x2 - x1)))
        ));

        EndTick2Y = new UIPropertyS<double>(UID(nameof(EndTick2Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            compute: (x1, x2, y1, y2, s) => (y2 + (TickY + s > 0 ? s : 0) * Math.Cos(Math.Atan2(y2 - y1, x2 - x1)))
        ));


        // Barb at start + (s - TickY)·n - TickX·d, that is 5 behind the tip and 2 to one side of
        // the main line; with start (0,0), a = 0 and s = 0, it is (-5, -2).
        StartArrow1X = new UIPropertyS<double>(UID(nameof(StartArrow1X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x1 + (TickY - s) * Math.Sin(a) - TickX * Math.Cos(a));
            }
        ));

        StartArrow1Y = new UIPropertyS<double>(UID(nameof(StartArrow1Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y1 - (TickY - s) * Math.Cos(a) - TickX * Math.Sin(a));
            }
        ));

        // Opposite barb at start + (s + TickY)·n - TickX·d; the same example gives (-5, 2).
        StartArrow2X = new UIPropertyS<double>(UID(nameof(StartArrow2X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x1 - (TickY + s) * Math.Sin(a) - TickX * Math.Cos(a));
            }
        ));

        StartArrow2Y = new UIPropertyS<double>(UID(nameof(StartArrow2Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y1 + (TickY + s) * Math.Cos(a) - TickX * Math.Sin(a));
            }
        ));

        // The tip sits on the shifted main line at start + s·n, and the barbs lie at -TickX·d, so
        // this head points toward the end point.
        StartArrow3X = new UIPropertyS<double>(UID(nameof(StartArrow3X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x1 - s * Math.Sin(a));
            }
        ));

        StartArrow3Y = new UIPropertyS<double>(UID(nameof(StartArrow3Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y1 + s * Math.Cos(a));
            }
        ));

        // End barbs use +TickX·d instead of -TickX·d, placing them past the end so this head
        // points back toward the start. With end (100,0), a = 0 and s = 0, they are (105, -2) and
        // (105, 2).
        EndArrow1X = new UIPropertyS<double>(UID(nameof(EndArrow1X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x2 + (TickY - s) * Math.Sin(a) + TickX * Math.Cos(a));
            }
        ));

        EndArrow1Y = new UIPropertyS<double>(UID(nameof(EndArrow1Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y2 - (TickY - s) * Math.Cos(a) + TickX * Math.Sin(a));
            }
        ));

        EndArrow2X = new UIPropertyS<double>(UID(nameof(EndArrow2X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x2 - (TickY + s) * Math.Sin(a) + TickX * Math.Cos(a));
            }
        ));

        EndArrow2Y = new UIPropertyS<double>(UID(nameof(EndArrow2Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y2 + (TickY + s) * Math.Cos(a) + TickX * Math.Sin(a));
            }
        ));

        // Tip at end + s·n, on the main line.
        EndArrow3X = new UIPropertyS<double>(UID(nameof(EndArrow3X)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (x2 - s * Math.Sin(a));
            }
        ));

        EndArrow3Y = new UIPropertyS<double>(UID(nameof(EndArrow3Y)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return (y2 + s * Math.Cos(a));
            }
        ));

        // The label point is end + (s - 2·Gauge1)·n + TickX·d: 20 across from the main line on the
        // side opposite positive n, and 5 past the end. For end (100,0), a = 0 and s = 0, this is
        // Left 105, Top -20.
        LabelPosition = new UIPropertyS<Thickness>(UID(nameof(LabelPosition)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            Sideshift,
            (x1, x2, y1, y2, s) =>
            {
                var a = Math.Atan2(y2 - y1, x2 - x1);
                return new Thickness(
                    x2 + (2 * Gauge1 - s) * Math.Sin(a) + TickX * Math.Cos(a),
                    y2 - (2 * Gauge1 - s) * Math.Cos(a) + TickX * Math.Sin(a), 0, 0);
            }
        ));

        // Converts the radian angle to degrees and ignores Sideshift; a span from (0,0) to (0,10)
        // gives 90, and one from (10,0) to (0,0) gives 180.
        LabelAngle = new UIPropertyS<double>(UID(nameof(LabelAngle)), UIAutoCompute.Get(
            StartX,
            EndX,
            StartY,
            EndY,
            compute: (x1, x2, y1, y2) => Math.Atan2(y2 - y1, x2 - x1) / Math.PI * 180
        ));

        // Not derived from the coordinates; unlike the other outputs, it is built with a
        // UIPropertyCA<bool> instead of UIAutoCompute.Get.
        ShowMainLine = new UIPropertyS<bool>(UID(nameof(ShowMainLine)), new UIPropertyCA<bool>(null, true, null, null));
    }
}
