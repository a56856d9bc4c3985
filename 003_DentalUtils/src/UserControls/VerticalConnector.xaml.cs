/*
 * Derives connector coordinates from the control's arranged size and publishes them as six double
 * dependency properties. Each arrange pass recalculates all six and writes them through Set, which
 * skips values equal to those already stored.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using Windows.Foundation;

namespace Dental.Utils.UserControls
{
    public sealed partial class VerticalConnector : UserControl
    {
        public VerticalConnector()
        {
            this.InitializeComponent();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Coordinates come from the size the base arrange returns, not from finalSize, and
            // that same size is returned unchanged.
            var res = base.ArrangeOverride(finalSize);
            // The int casts truncate: for a width of 41, 41 / 2 - 1 is 19.5, so MidX becomes 19
            // and RightX becomes 39.
            MidX = (int)(res.Width / 2 - 1);
            // LeftX and LowY stay at zero, the left and top edges of the control.
            LeftX = 0;
            RightX = (int)res.Width - 2;

            LowY = 0;
            // SubY sits five units above the bottom edge: for a height of 30 it is 25, with HighY
            // at 30. A height under 5 gives a negative SubY.
            SubY = (int)res.Height - 5;
            HighY = (int)res.Height;
            return res;
        }

        /// <summary>
        /// Returns true only when the value differs from the stored one under T's default comparer;
        /// T must match the property's stored type or the cast fails.
        /// </summary>
        public bool Set<T>(DependencyProperty property, T field)
        {
            if (EqualityComparer<T>.Default.Equals(field, (T)GetValue(property)))
                return false;
            SetValue(property, field);
            return true;
        }

        /// <summary>
        /// The callback writes the new value back through MidX; because it already equals the
        /// stored value, Set returns false and the change does not repeat. The other five
        /// properties follow this pattern.
        /// </summary>
        public static readonly DependencyProperty MidXProperty =
            DependencyProperty.Register("MidX", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.MidX = (double)args.NewValue; }));

        public double MidX
        {
            get { return (double)GetValue(MidXProperty); }
            set { Set(MidXProperty, value); }
        }

        public static readonly DependencyProperty LeftXProperty =
            DependencyProperty.Register("LeftX", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.LeftX = (double)args.NewValue; }));

        public double LeftX
        {
            get { return (double)GetValue(LeftXProperty); }
            set { Set(LeftXProperty, value); }
        }

        public static readonly DependencyProperty RightXProperty =
            DependencyProperty.Register("RightX", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.RightX = (double)args.NewValue; }));

        public double RightX
        {
            get { return (double)GetValue(RightXProperty); }
            set { Set(RightXProperty, value); }
        }

        public static readonly DependencyProperty LowYProperty =
            DependencyProperty.Register("LowY", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.LowY = (double)args.NewValue; }));

        public double LowY
        {
            get { return (double)GetValue(LowYProperty); }
            set { Set(LowYProperty, value); }
        }

        public static readonly DependencyProperty SubYProperty =
            DependencyProperty.Register("SubY", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.SubY = (double)args.NewValue; }));

        public double SubY
        {
            get { return (double)GetValue(SubYProperty); }
            set { Set(SubYProperty, value); }
        }

        public static readonly DependencyProperty HighYProperty =
            DependencyProperty.Register("HighY", typeof(double), typeof(VerticalConnector), new PropertyMetadata(0.0,
            (o, args) => { if (o is not VerticalConnector s) return; s.HighY = (double)args.NewValue; }));

        public double HighY
        {
            get { return (double)GetValue(HighYProperty); }
            set { Set(HighYProperty, value); }
        }
    }
}
