namespace Dental.Utils.Controls
{
    using Dental.Utils.MVVM.RelayCommands;

    using CommunityToolkit.WinUI;
#if WINDOWS
    using Microsoft.UI.Input;
#endif
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Imaging;
    using Microsoft.UI.Xaml.Shapes;
    
    using System;
    using System.Diagnostics;
    using System.Windows.Input;

    public sealed class ToothSchemaControl : UserControl
    {
        #region Private
#if WINDOWS //Code might not work good with different pixel scales
        private PointerPoint? firstPointerOnControl;
        private PointerPoint? capturedPointer = null;
        private bool released = false;
#endif
        private Canvas imagePanel;
        private Image image;
        private Image UpperT11;
        private Image UpperT21;
        private Image UpperT31;
        private Image UpperT41;
        private Image LowerT31;
        private Image LowerT41;
        private Path ClipPath;
        private RectangleGeometry rect11_18;
        private RectangleGeometry rect21_28;
        private RectangleGeometry rect31_38;
        private RectangleGeometry rect41_48;
        private Thickness leftMargin;
        private Thickness rightMargin;

        public bool IsUpperJaw
        {
            get { return (bool)GetValue(IsUpperJawProperty); }
            set { SetValue(IsUpperJawProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsUpperJaw. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsUpperJawProperty =
            DependencyProperty.Register("IsUpperJaw", typeof(bool), typeof(ToothSchemaControl), new PropertyMetadata(default(bool)));
        public bool IsLowerJaw
        {
            get { return (bool)GetValue(IsLowerJawProperty); }
            set { SetValue(IsLowerJawProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsLowerJaw. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsLowerJawProperty =
            DependencyProperty.Register("IsLowerJaw", typeof(bool), typeof(ToothSchemaControl), new PropertyMetadata(default(bool)));


        #endregion
        #region Public

        // Brush T11
        public Brush T11Brush
        {
            get { return (Brush)GetValue(T11BrushProperty); }
            set { SetValue(T11BrushProperty, value); }
        }
        public static readonly DependencyProperty T11BrushProperty =
            DependencyProperty.Register("T11Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T12
        public Brush T12Brush
        {
            get { return (Brush)GetValue(T12BrushProperty); }
            set { SetValue(T12BrushProperty, value); }
        }
        public static readonly DependencyProperty T12BrushProperty =
            DependencyProperty.Register("T12Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T13
        public Brush T13Brush
        {
            get { return (Brush)GetValue(T13BrushProperty); }
            set { SetValue(T13BrushProperty, value); }
        }
        public static readonly DependencyProperty T13BrushProperty =
            DependencyProperty.Register("T13Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T14
        public Brush T14Brush
        {
            get { return (Brush)GetValue(T14BrushProperty); }
            set { SetValue(T14BrushProperty, value); }
        }
        public static readonly DependencyProperty T14BrushProperty =
            DependencyProperty.Register("T14Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T15
        public Brush T15Brush
        {
            get { return (Brush)GetValue(T15BrushProperty); }
            set { SetValue(T15BrushProperty, value); }
        }
        public static readonly DependencyProperty T15BrushProperty =
            DependencyProperty.Register("T15Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T16
        public Brush T16Brush
        {
            get { return (Brush)GetValue(T16BrushProperty); }
            set { SetValue(T16BrushProperty, value); }
        }
        public static readonly DependencyProperty T16BrushProperty =
            DependencyProperty.Register("T16Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T17
        public Brush T17Brush
        {
            get { return (Brush)GetValue(T17BrushProperty); }
            set { SetValue(T17BrushProperty, value); }
        }
        public static readonly DependencyProperty T17BrushProperty =
            DependencyProperty.Register("T17Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T18
        public Brush T18Brush
        {
            get { return (Brush)GetValue(T18BrushProperty); }
            set { SetValue(T18BrushProperty, value); }
        }
        public static readonly DependencyProperty T18BrushProperty =
            DependencyProperty.Register("T18Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T21
        public Brush T21Brush
        {
            get { return (Brush)GetValue(T21BrushProperty); }
            set { SetValue(T21BrushProperty, value); }
        }
        public static readonly DependencyProperty T21BrushProperty =
            DependencyProperty.Register("T21Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T22
        public Brush T22Brush
        {
            get { return (Brush)GetValue(T22BrushProperty); }
            set { SetValue(T22BrushProperty, value); }
        }
        public static readonly DependencyProperty T22BrushProperty =
            DependencyProperty.Register("T22Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T23
        public Brush T23Brush
        {
            get { return (Brush)GetValue(T23BrushProperty); }
            set { SetValue(T23BrushProperty, value); }
        }
        public static readonly DependencyProperty T23BrushProperty =
            DependencyProperty.Register("T23Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T24
        public Brush T24Brush
        {
            get { return (Brush)GetValue(T24BrushProperty); }
            set { SetValue(T24BrushProperty, value); }
        }
        public static readonly DependencyProperty T24BrushProperty =
            DependencyProperty.Register("T24Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T25
        public Brush T25Brush
        {
            get { return (Brush)GetValue(T25BrushProperty); }
            set { SetValue(T25BrushProperty, value); }
        }
        public static readonly DependencyProperty T25BrushProperty =
            DependencyProperty.Register("T25Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T26
        public Brush T26Brush
        {
            get { return (Brush)GetValue(T26BrushProperty); }
            set { SetValue(T26BrushProperty, value); }
        }
        public static readonly DependencyProperty T26BrushProperty =
            DependencyProperty.Register("T26Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T27
        public Brush T27Brush
        {
            get { return (Brush)GetValue(T27BrushProperty); }
            set { SetValue(T27BrushProperty, value); }
        }
        public static readonly DependencyProperty T27BrushProperty =
            DependencyProperty.Register("T27Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T28
        public Brush T28Brush
        {
            get { return (Brush)GetValue(T28BrushProperty); }
            set { SetValue(T28BrushProperty, value); }
        }
        public static readonly DependencyProperty T28BrushProperty =
            DependencyProperty.Register("T28Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T31
        public Brush T31Brush
        {
            get { return (Brush)GetValue(T31BrushProperty); }
            set { SetValue(T31BrushProperty, value); }
        }
        public static readonly DependencyProperty T31BrushProperty =
            DependencyProperty.Register("T31Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T32
        public Brush T32Brush
        {
            get { return (Brush)GetValue(T32BrushProperty); }
            set { SetValue(T32BrushProperty, value); }
        }
        public static readonly DependencyProperty T32BrushProperty =
            DependencyProperty.Register("T32Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T33
        public Brush T33Brush
        {
            get { return (Brush)GetValue(T33BrushProperty); }
            set { SetValue(T33BrushProperty, value); }
        }
        public static readonly DependencyProperty T33BrushProperty =
            DependencyProperty.Register("T33Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T34
        public Brush T34Brush
        {
            get { return (Brush)GetValue(T34BrushProperty); }
            set { SetValue(T34BrushProperty, value); }
        }
        public static readonly DependencyProperty T34BrushProperty =
            DependencyProperty.Register("T34Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T35
        public Brush T35Brush
        {
            get { return (Brush)GetValue(T35BrushProperty); }
            set { SetValue(T35BrushProperty, value); }
        }
        public static readonly DependencyProperty T35BrushProperty =
            DependencyProperty.Register("T35Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T36
        public Brush T36Brush
        {
            get { return (Brush)GetValue(T36BrushProperty); }
            set { SetValue(T36BrushProperty, value); }
        }
        public static readonly DependencyProperty T36BrushProperty =
            DependencyProperty.Register("T36Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T37
        public Brush T37Brush
        {
            get { return (Brush)GetValue(T37BrushProperty); }
            set { SetValue(T37BrushProperty, value); }
        }
        public static readonly DependencyProperty T37BrushProperty =
            DependencyProperty.Register("T37Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T38
        public Brush T38Brush
        {
            get { return (Brush)GetValue(T38BrushProperty); }
            set { SetValue(T38BrushProperty, value); }
        }
        public static readonly DependencyProperty T38BrushProperty =
            DependencyProperty.Register("T38Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T41
        public Brush T41Brush
        {
            get { return (Brush)GetValue(T41BrushProperty); }
            set { SetValue(T41BrushProperty, value); }
        }
        public static readonly DependencyProperty T41BrushProperty =
            DependencyProperty.Register("T41Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T42
        public Brush T42Brush
        {
            get { return (Brush)GetValue(T42BrushProperty); }
            set { SetValue(T42BrushProperty, value); }
        }
        public static readonly DependencyProperty T42BrushProperty =
            DependencyProperty.Register("T42Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T43
        public Brush T43Brush
        {
            get { return (Brush)GetValue(T43BrushProperty); }
            set { SetValue(T43BrushProperty, value); }
        }
        public static readonly DependencyProperty T43BrushProperty =
            DependencyProperty.Register("T43Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T44
        public Brush T44Brush
        {
            get { return (Brush)GetValue(T44BrushProperty); }
            set { SetValue(T44BrushProperty, value); }
        }
        public static readonly DependencyProperty T44BrushProperty =
            DependencyProperty.Register("T44Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T45
        public Brush T45Brush
        {
            get { return (Brush)GetValue(T45BrushProperty); }
            set { SetValue(T45BrushProperty, value); }
        }
        public static readonly DependencyProperty T45BrushProperty =
            DependencyProperty.Register("T45Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T46
        public Brush T46Brush
        {
            get { return (Brush)GetValue(T46BrushProperty); }
            set { SetValue(T46BrushProperty, value); }
        }
        public static readonly DependencyProperty T46BrushProperty =
            DependencyProperty.Register("T46Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T47
        public Brush T47Brush
        {
            get { return (Brush)GetValue(T47BrushProperty); }
            set { SetValue(T47BrushProperty, value); }
        }
        public static readonly DependencyProperty T47BrushProperty =
            DependencyProperty.Register("T47Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        // Brush T48
        public Brush T48Brush
        {
            get { return (Brush)GetValue(T48BrushProperty); }
            set { SetValue(T48BrushProperty, value); }
        }
        public static readonly DependencyProperty T48BrushProperty =
            DependencyProperty.Register("T48Brush", typeof(Brush), typeof(ToothSchemaControl), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.MediumBlue)));

        public IRelayCommand PointerPressedCommand
        {
            get { return (IRelayCommand)GetValue(PointerPressedCommandProperty); }
            set { SetValue(PointerPressedCommandProperty, value); }
        }
        public static readonly DependencyProperty PointerPressedCommandProperty =
            DependencyProperty.Register("PointerPressedCommand", typeof(IRelayCommand), typeof(ToothSchemaControl), new PropertyMetadata(default));

        #endregion
        public ToothSchemaControl()
        {
            this.DefaultStyleKey = typeof(ToothSchemaControl);
            Loaded += OnLoaded;
#if WINDOWS
            ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
            PointerPressed += ToothSchemaControl_PointerPressed;
            PointerMoved += ToothSchemaControl_PointerMoved;
            PointerReleased += ToothSchemaControl_PointerReleased;
            PointerCaptureLost += ToothSchemaControl_PointerCaptureLost;
#endif
            SizeChanged += ToothSchemaControl_SizeChanged;
        }

        protected override void OnApplyTemplate()
        {
            imagePanel = (Canvas)GetTemplateChild("image");
            image = (Microsoft.UI.Xaml.Controls.Image)GetTemplateChild("ToothSchemaImage");
            UpperT11 = image.FindName("UpperT11") as Image;
            UpperT21 = image.FindName("UpperT21") as Image;
            UpperT31 = image.FindName("UpperT31") as Image;
            UpperT41 = image.FindName("UpperT41") as Image;
            LowerT31 = image.FindName("LowerT31") as Image;
            LowerT41 = image.FindName("LowerT41") as Image;
            ClipPath = image.FindName("ClipPath") as Path;
            rect11_18 = image.FindName("RectUpper618") as RectangleGeometry;
            rect21_28 = image.FindName("RectUpper619") as RectangleGeometry;
            rect31_38 = image.FindName("RectLower718") as RectangleGeometry;
            rect41_48 = image.FindName("RectLower719") as RectangleGeometry;
        }

        private void ToothSchemaControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculateSize();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RecalculateSize();
        }

        private void RecalculateSize() // Resize and translate the tooth schema screen
        {
            if (image == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            if (IsUpperJaw || IsLowerJaw)
            {
                if (image.ActualWidth < image.ActualHeight) // Change this option if vertical or horizontal scrolling is preffered
                {
                    if (ActualWidth < ActualHeight)
                        image.Width = ActualWidth;
                    else
                        image.Width = ActualHeight;

                }
                else
                {
                    if (ActualWidth < ActualHeight)
                        image.Width = image.Height;
                    else
                        image.Width = ActualWidth;
                }
            }
            else
            {
                image.Width = ActualHeight; // To show full height adjust width with height
                image.HorizontalAlignment = HorizontalAlignment.Center;
            }
            //Image is lthe main element that can be resized into two, this code resizes the imagepanel attachen to the UserControl width
            imagePanel.Width = image.Width / 2;
            if (UpperT11 != null)
                UpperT11.Width = imagePanel.Width;
            UpperT21.Width = imagePanel.Width;
            UpperT31.Width = imagePanel.Width;
            UpperT41.Width = imagePanel.Width;
            LowerT31.Width = imagePanel.Width;
            LowerT41.Width = imagePanel.Width;
            image.Height = 2 * image.Width;
            rect11_18.Rect = new Windows.Foundation.Rect(0, 0, imagePanel.Width, imagePanel.Width);
            rect21_28.Rect = new Windows.Foundation.Rect(imagePanel.Width, 0, imagePanel.Width, imagePanel.Width);
            rect31_38.Rect = new Windows.Foundation.Rect(0, imagePanel.Width, imagePanel.Width, imagePanel.Width);
            rect41_48.Rect = new Windows.Foundation.Rect(imagePanel.Width, imagePanel.Width, imagePanel.Width, imagePanel.Width);
            if (IsUpperJaw || IsLowerJaw)
            {
                if (ActualWidth > ActualHeight)
                {
                    imagePanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    imagePanel.Width = Math.Abs(ActualWidth - image.Width); // Width of the sides
                    rightMargin = new Thickness(0);
                    leftMargin = new Thickness(0);
                }
                else
                {
                    imagePanel.HorizontalAlignment = HorizontalAlignment.Center;
                    imagePanel.Width = imagePanel.Width - (Math.Abs(ActualWidth - image.Width) / 2); // Width of the sides
                    rightMargin = new Thickness(Math.Abs(ActualWidth - image.Width) / 2, 0, 0, 0);
                    leftMargin = new Thickness(0, 0, Math.Abs(ActualWidth - image.Width) / 2, 0);
                }
            }
            else
                leftMargin = new Thickness(0, 0, ActualWidth - image.Width, 0);
            if (IsUpperJaw)
            {
                imagePanel.Margin = new Thickness(0, 0, 0, ActualHeight - image.Height / 2);
            }
            else if (IsLowerJaw)
            {
                imagePanel.Margin = new Thickness(0, image.Height / 2, 0, 0);
            }
            else
            {
                imagePanel.Margin = leftMargin;
            }
        }

#if WINDOWS
        private void ToothSchemaControl_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            released = false;
            var pointerPoint = e.GetCurrentPoint(this);
            if (firstPointerOnControl == null)
            {
                if (pointerPoint.Properties.IsPrimary)
                {
                    firstPointerOnControl = pointerPoint;
                    CapturePointer(e.Pointer);
                    capturedPointer = pointerPoint;
                    Debug.WriteLine("N° of points {0}", pointerPoint);
                }
            }
        }

        private void ToothSchemaControl_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            Debug.WriteLine("C");
            released = false;
            if (capturedPointer != null && e.Pointer.PointerId == capturedPointer.PointerId)
            {
                capturedPointer = null;
                firstPointerOnControl = null;
            }
            ReleasePointerCapture(e.Pointer);
        }

        private void ToothSchemaControl_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (!released)
            {
                var pointerPoint = e.GetCurrentPoint(this);
                released = true;
                Debug.WriteLine("R");
                if (capturedPointer != null && e.Pointer.PointerId == capturedPointer.PointerId)
                {
                    capturedPointer = null;
                    firstPointerOnControl = null;
                    ReleasePointerCapture(e.Pointer);
                }
            }
        }

        private void ToothSchemaControl_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (capturedPointer != null && e.GetCurrentPoint(this).PointerId == capturedPointer.PointerId)
            {
                Debug.WriteLine("M");
                var pp = e.GetCurrentPoint(this);

                if (Math.Abs(firstPointerOnControl.Position.X - pp.Position.X) <= 30 &&
                    Math.Abs(firstPointerOnControl.Position.Y - pp.Position.Y) <= 30)
                {
                    return;
                }

                releasePointer();
                PointerPressedCommand?.Execute(pp);
            }
        }
        private void releasePointer()
        {
            if (!released)
            {
                released = true;
                if (capturedPointer != null)
                {
                    capturedPointer = null;
                    firstPointerOnControl = null;
                    ReleasePointerCaptures();
                }
            }
        }
#endif
    }
}
