using System;
using System.Collections.Generic;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Controls;

public class AngleArrow : PropertyChangedBase
{
    /// <summary>
    /// X-coordinate of the center of the control
    /// </summary>
    public readonly UIPropertyS<double> CenterX;

    /// <summary>
    /// Y-coordinate of the center of the control
    /// </summary>
    public readonly UIPropertyS<double> CenterY;

    /// <summary>
    /// X-coordinate of the right end of the control
    /// </summary>
    public readonly UIPropertyS<double> EndX;

    /// <summary>
    /// Y-coordinate of the right end of the control
    /// </summary>
    public readonly UIPropertyS<double> EndY;

    /// <summary>
    /// X-coordinate of the left end of the control
    /// </summary>
    public readonly UIPropertyS<double> StartX;

    /// <summary>
    /// Y-coordinate of the left end of the control
    /// </summary>
    public readonly UIPropertyS<double> StartY;

    /// <summary>
    /// X-coordinate of the endpoint of line segment that combines center with
    /// the start (relates to angle measuring)
    /// </summary>
    public readonly UIPropertyS<double> Line1X;

    /// <summary>
    /// Y-coordinate of the endpoint of line segment that combines center with
    /// the start (relates to angle measuring)
    /// </summary>
    public readonly UIPropertyS<double> Line1Y;

    /// <summary>
    /// X-coordinate of the endpoint of line segment that combines center with
    /// the and (relates to angle measuring
    /// </summary>
    public readonly UIPropertyS<double> Line2X;

    /// <summary>
    /// Y-coordinate of the endpoint of line segment that combines center with
    /// the and (relates to angle measuring
    /// </summary>
    public readonly UIPropertyS<double> Line2Y;

    /// <summary>
    /// Coordinates of the arc segment that connects Line1 and Line2
    /// </summary>
    public readonly UIPropertyC<List<Point>> Arc;

    /// <summary>
    /// Coordinates of the start arrow of the control, directed into
    /// the angle (first half)
    /// </summary>
    public readonly UIPropertyC<List<Point>> StartArrow1;

    /// <summary>
    /// Coordinates of the start arrow of the control, directed into
    /// the angle (second half) 
    /// </summary>
    public readonly UIPropertyC<List<Point>> StartArrow2;

    /// <summary>
    /// Coordinates of the end arrow of the control, directed into
    /// the angle (first half)
    /// </summary>
    public readonly UIPropertyC<List<Point>> EndArrow1;

    /// <summary>
    /// Coordinates of the end arrow of the control, directed into
    /// the angle (second half) 
    /// </summary>
    public readonly UIPropertyC<List<Point>> EndArrow2;

    /// <summary>
    /// Length by which Line1 and Line2 extend beyond Start and End
    /// </summary>
    public const double Gauge1 = 10;

    /// <summary>
    /// Distance from Text X to the corresponding line
    /// </summary>
    public const double Gauge2 = 60;

    /// <summary>
    /// Arrow Width
    /// </summary>
    public const double TickY = 2;

    /// <summary>
    /// Arrow Height
    /// </summary>
    public const double TickX = 5;

    /// <summary>
    /// X-coordinate of bottom or top point near Text
    /// </summary>
    public readonly UIPropertyS<double> TextLineX;

    /// <summary>
    /// Y-coordinate of bottom or top point near Text
    /// </summary>
    public readonly UIPropertyS<double> TextLineY;

    /// <summary>
    /// Text to display in the Text field
    /// </summary>
    public readonly UIPropertyC<string?> Text;

    /// <summary>
    /// Position of the Text field
    /// </summary>
    public readonly UIPropertyS<Thickness> LabelPosition;

    /// <summary>
    /// Rotation angle of the Text field
    /// </summary>
    public readonly UIPropertyS<double> LabelAngle;

    /// <summary>
    /// Visibility of the marking
    /// </summary>
    public readonly UIPropertyS<Visibility> Visible;

    // Note: sign is important for SmallDiff below.
    private const float SmallDiff = 0.001f;

    public AngleArrow() 
    {
        Text = new UIPropertyC<string?>(UID(nameof(Text)));

        // The whole marking collapses while Text is null or empty and reappears as soon as Text
        // has characters.
        Visible = new UIPropertyS<Visibility>(UID(nameof(Visible)), 
            UIAutoCompute.Get(Text, 
                t => string.IsNullOrEmpty(t) ? Visibility.Collapsed : Visibility.Visible));

        // The coordinate inputs are created before any computed property, because each
        // UIAutoCompute.Get call receives them as sources.
        StartX = new UIPropertyS<double>(UID(nameof(StartX)));
        StartY = new UIPropertyS<double>(UID(nameof(StartY)));
        CenterX = new UIPropertyS<double>(UID(nameof(CenterX)));
        CenterY = new UIPropertyS<double>(UID(nameof(CenterY)));
        EndX = new UIPropertyS<double>(UID(nameof(EndX)));
        EndY = new UIPropertyS<double>(UID(nameof(EndY)));


        Arc = new UIPropertyC<List<Point>>(UID(nameof(Arc)),
            UIAutoCompute.Get(StartX, StartY, CenterX, CenterY, EndX, EndY, (x1, y1, x2, y2, x3, y3) =>
            {
                var pts = new List<Point>();
                // Start and end are taken relative to the center. Atan2 returns angles in (-π, π].
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                // The radius is the shorter arm length, so the arc ends exactly on the shorter arm
                // and stays inside the longer one. For arms of length 30 and 50, r is 30.
                double r = Math.Sqrt(Math.Min((y1-y2)*(y1-y2) + (x1-x2)*(x1-x2), (y3-y2)*(y3-y2) + (x3-x2)*(x3-x2)));
                for (int i = 0; i <= 20; i++)
                {
                    // Theta is interpolated linearly from angle1 to angle2 without wrapping at ±π.
                    // The arc therefore follows the raw Atan2 difference, and when that difference
                    // exceeds π it sweeps the reflex side. Twenty steps give 21 points, and both
                    // ends are included.
                    double theta = angle1 + i * (angle2 - angle1) / 20;
                    pts.Add(new Point(x2 + r * Math.Cos(theta), y2 + r * Math.Sin(theta)));
                }
                return pts;
            }));

        StartArrow1 = new UIPropertyC<List<Point>>(UID(nameof(StartArrow1)),
            UIAutoCompute.Get(StartX, StartY, CenterX, CenterY, EndX, EndY, (x1, y1, x2, y2, x3, y3) =>
            {
                var pts = new List<Point>();
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double r = Math.Sqrt(Math.Min((y1-y2)*(y1-y2) + (x1-x2)*(x1-x2), (y3-y2)*(y3-y2) + (x3-x2)*(x3-x2)));
                for (int i = 0; i <= 20; i++)
                {
                    // Offsetting by TickX / r radians moves the tip about TickX pixels along the
                    // arc at radius r. The sign sends it from angle1 toward angle2. When angle1
                    // and angle2 are within SmallDiff of each other, the sign is -1.
                    double theta = angle1 + TickX * i / 20 / r * (angle1 + SmallDiff < angle2 ? 1: -1);
                    // This is the inner half of the arrowhead. The radius shrinks from r to r -
                    // TickY, so with TickY = 2 the last point sits 2 pixels inside the arc.
                    pts.Add(new Point(x2 + (r - TickY * i / 20) * Math.Cos(theta), y2 + (r - TickY * i / 20) * Math.Sin(theta)));
                }
                return pts;
            }));

        StartArrow2 = new UIPropertyC<List<Point>>(UID(nameof(StartArrow2)),
            UIAutoCompute.Get(StartX, StartY, CenterX, CenterY, EndX, EndY, (x1, y1, x2, y2, x3, y3) =>
            {
                var pts = new List<Point>();
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double r = Math.Sqrt(Math.Min((y1-y2)*(y1-y2) + (x1-x2)*(x1-x2), (y3-y2)*(y3-y2) + (x3-x2)*(x3-x2)));
                for (int i = 0; i <= 20; i++)
                {
                    double theta = angle1 + TickX * i / 20 / r * (angle1 + SmallDiff < angle2 ? 1: -1);
                    // This is the outer half. The radius grows from r to r + TickY, mirroring
                    // StartArrow1 about the arc.
                    pts.Add(new Point(x2 + (r + TickY * i / 20) * Math.Cos(theta), y2 + (r + TickY * i / 20) * Math.Sin(theta)));
                }
                return pts;
            }));

        EndArrow1 = new UIPropertyC<List<Point>>(UID(nameof(EndArrow1)),
            UIAutoCompute.Get(StartX, StartY, CenterX, CenterY, EndX, EndY, (x1, y1, x2, y2, x3, y3) =>
            {
                var pts = new List<Point>();
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double r = Math.Sqrt(Math.Min((y1-y2)*(y1-y2) + (x1-x2)*(x1-x2), (y3-y2)*(y3-y2) + (x3-x2)*(x3-x2)));
                for (int i = 0; i <= 20; i++)
                {
                    // The end arrowhead starts at angle2 and steps back toward angle1, using the
                    // same sign test as the start arrowhead so that both point into the angle.
                    double theta = angle2 - TickX * i / 20 / r * (angle1 + SmallDiff < angle2 ? 1 : -1);
                    pts.Add(new Point(x2 + (r - TickY * i / 20) * Math.Cos(theta), y2 + (r - TickY * i / 20) * Math.Sin(theta)));
                }
                return pts; 
            }));

        EndArrow2 = new UIPropertyC<List<Point>>(UID(nameof(EndArrow2)),
            UIAutoCompute.Get(StartX, StartY, CenterX, CenterY, EndX, EndY, (x1, y1, x2, y2, x3, y3) =>
            {
                var pts = new List<Point>();
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double r = Math.Sqrt(Math.Min((y1-y2)*(y1-y2) + (x1-x2)*(x1-x2), (y3-y2)*(y3-y2) + (x3-x2)*(x3-x2)));
                for (int i = 0; i <= 20; i++)
                {
                    double theta = angle2 - TickX * i / 20 / r * (angle1 + SmallDiff < angle2 ? 1 : -1);
                    pts.Add(new Point(x2 + (r + TickY * i / 20) * Math.Cos(theta), y2 + (r + TickY * i / 20) * Math.Sin(theta)));
                }
                return pts; 
            }));



        // This extends the line Gauge1 beyond Start, pointing away from the center. With Start at
        // (0, 0) and center at (10, 0), Line1X is -10 and Line1Y is 0.
        Line1X = new UIPropertyS<double>(UID(nameof(Line1X)),
            UIAutoCompute.Get(StartX, CenterX, StartY, CenterY, (x1, x2, y1, y2) => 
                x1 - Gauge1 * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))));

        Line1Y = new UIPropertyS<double>(UID(nameof(Line1Y)),
            UIAutoCompute.Get(StartX, CenterX, StartY, CenterY, (x1, x2, y1, y2) =>
                y1 - Gauge1 * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))));

        // This is the same extension as Line1, applied beyond End.
        Line2X = new UIPropertyS<double>(UID(nameof(Line2X)),
            UIAutoCompute.Get(EndX, CenterX, EndY, CenterY, (x1, x2, y1, y2) =>
                x1 - Gauge1 * Math.Cos(Math.Atan2(y2 - y1, x2 - x1))));

        Line2Y = new UIPropertyS<double>(UID(nameof(Line2Y)),
            UIAutoCompute.Get(EndX, CenterX, EndY, CenterY, (x1, x2, y1, y2) =>
                y1 - Gauge1 * Math.Sin(Math.Atan2(y2 - y1, x2 - x1))));

        TextLineX = new UIPropertyS<double>(UID(nameof(TextLineX)),
            UIAutoCompute.Get(EndX, CenterX, StartX, EndY, CenterY, StartY, (x1, x2, x3, y1, y2, y3) =>
            {
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                // This point lies Gauge2 from End, perpendicular to the center-end line. The sign
                // picks the side and must stay the exact complement of the test in LabelPosition
                // and LabelAngle, or the line and label part. For example, with End at (10, 0) and
                // center at (0, 0), TextLineX is 10 and TextLineY is ±60.
                return x1 + Gauge2 * Math.Sin(Math.Atan2(y2 - y1, x2 - x1)) * (angle2 + SmallDiff < angle1 ? 1 : -1);
            }));

        TextLineY = new UIPropertyS<double>(UID(nameof(TextLineY)),
            UIAutoCompute.Get(EndX, CenterX, StartX, EndY, CenterY, StartY, (x1, x2, x3, y1, y2, y3) =>
            {
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                return y1 - Gauge2 * Math.Cos(Math.Atan2(y2 - y1, x2 - x1)) * (angle2 + SmallDiff < angle1 ? 1 : -1);
            }));

        LabelPosition = new UIPropertyS<Thickness>(UID(nameof(LabelPosition)),
            UIAutoCompute.Get(EndX, CenterX, StartX, EndY, CenterY, StartY, (x1, x2, x3, y1, y2, y3) =>
            {
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                // This is the direction from center to End measured from the upward axis, with its
                // arguments swapped relative to Atan2(dy, dx). Sin and cos of angle3 then give
                // offsets perpendicular to and along the end line.
                double angle3 = Math.Atan2(x1 - x2, y2 - y1);
                var s = 1;
                // This is the same tie rule as TextLineX/Y. It flips the label to the other side
                // of the end line when angle2 is not clearly below angle1.
                if (angle2 + SmallDiff >= angle1)
                {
                    s = -1;
                }
                // The label is placed 20 perpendicular and 5 along the end line from End. The
                // result is returned as a left/top margin, with right and bottom fixed at 0.
                return new Thickness(x1 + 20 * Math.Sin(angle3) * s + 5 * Math.Cos(angle3) * s, y1 - 20 * Math.Cos(angle3) * s + 5 * Math.Sin(angle3) * s, 0, 0);
            }));

        LabelAngle = new UIPropertyS<double>(UID(nameof(LabelAngle)),
            UIAutoCompute.Get(EndX, CenterX, StartX, EndY, CenterY, StartY, (x1, x2, x3, y1, y2, y3) =>
            {
                double angle2 = Math.Atan2(y3 - y2, x3 - x2);
                double angle1 = Math.Atan2(y1 - y2, x1 - x2);
                double angle3 = Math.Atan2(x1 - x2, y2 - y1);
                // The condition must match LabelPosition, so that a label moved to the other side
                // is also turned by π and reads the same way relative to the line.
                if (angle2 + SmallDiff >= angle1)
                {
                    angle3 += Math.PI;
                }
                // The angle is converted to degrees for a rotation transform. For example, π/2
                // becomes 90.
                return angle3/Math.PI * 180;
            }));
    }
}

public abstract class AngleArrowUIT : TypedUserControl<AngleArrow>
{
    protected AngleArrowUIT() : base(false, false)
        { }
}
