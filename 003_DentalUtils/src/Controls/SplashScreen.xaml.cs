/*
 * Shows a splash page built from an embedded SVG picked by the app theme, with the "20XX" text
 * replaced by the build year, rendered to a bitmap sized to about a third of the display work
 * area. The constructor works out the theme, year, DPI scale and initial window size, then passes
 * them to LoadAndPatch. LoadAndPatch takes out a rect with id "Progress", removes it from the
 * drawing and publishes its colour, position and size as dependency properties scaled to
 * device-independent units, so bound markup can draw a bar there. Property setters go through Set,
 * which writes only changed values. Content is collapsed when the first navigation callback fires.
 */
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using Svg.Skia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Windows.Graphics;
using Windows.UI;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Экран заставки.
    /// </summary>
    public sealed partial class SplashScreen : Page
    {
        #region Fields

        /// <summary>
        /// Тема приложения.
        /// </summary>
        private readonly ElementTheme _theme;

        /// <summary>
        /// Пропорция.
        /// </summary>
        public const float Proportion = 0.33f;

        #endregion

        #region Properties

        /// <summary>
        /// SVG-контент.
        /// </summary>
        public ImageSource SVGContent
        {
            // Every property getter reads the dependency property directly; every setter goes
            // through Set, so assigning an equal value does nothing.
            get { return (ImageSource)GetValue(SVGContentProperty); }
            set { Set(SVGContentProperty, value); }
        }

        /// <summary>
        /// Кисть прогресса.
        /// </summary>
        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { Set(ProgressBrushProperty, value); }
        }

        /// <summary>
        /// Внешние поля прогресса.
        /// </summary>
        public Thickness ProgressMargin
        {
            get { return (Thickness)GetValue(ProgressMarginProperty); }
            set { Set(ProgressMarginProperty, value); }
        }

        /// <summary>
        /// Ширина прогресса.
        /// </summary>
        public double ProgressWidth
        {
            get { return (double)GetValue(ProgressWidthProperty); }
            set { Set(ProgressWidthProperty, value); }
        }

        /// <summary>
        /// Высота прогресса.
        /// </summary>
        public double ProgressHeight
        {
            get { return (double)GetValue(ProgressHeightProperty); }
            set { Set(ProgressHeightProperty, value); }
        }

        /// <summary>
        /// Видимость объектов.
        /// </summary>
        public Visibility VisibilityOf
        {
            get { return (Visibility)GetValue(VisibilityOfProperty); }
            set { Set(VisibilityOfProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор.
        /// </summary>
        public SplashScreen()
        {
            DateTime dt, odt;

            // The year comes from the build-date attribute when it exists and parses; otherwise
            // the current date is used.
            dt = (Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(BuildDateTimeAttribute)) as BuildDateTimeAttribute)?.Date is String date && DateTime.TryParse(date, out odt) ? odt : DateTime.Now;
            var year = dt.Year;
            
            var theme = SettingsStoreBase.ElementTheme;
            var darkUri = @"ms-appx:///Assets/SplashScreenDark.svg";
            var lightUri = @"ms-appx:///Assets/SplashScreenLight.svg";
            // Any theme other than Dark, including Default, selects the light image.
            var uri = theme == ElementTheme.Dark ? darkUri : lightUri;
            // The plain SVG is shown at once; LoadAndPatch replaces it later with the patched
            // bitmap, or leaves it in place if it stops early.
            SVGContent = new SvgImageSource(new Uri(uri));
            _theme = theme == ElementTheme.Dark ? ElementTheme.Dark : ElementTheme.Light;

            // InitializeComponent runs after SVGContent is set, so the markup starts with an image
            // already in place.
            InitializeComponent();

            var app = Application.Current as IWindowedApplication;
            var window = app?.MainWindow;
            var hWnd = app?.WindowHandle ?? IntPtr.Zero;
            var appWindow = app?.AppWindow;
            var windowId = app?.WindowId ?? default;
            // GetDpiForWindow reports 96 at 100% scaling, so dpiScale is 1.0 there and 1.5 at 144
            // DPI.
            var dpi = GetDpiForWindow(hWnd);
            var dpiScale = (float)dpi / 96;
            var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Nearest);
            float w, h;
            // With a display area, the window is first sized to Proportion of the work area and
            // centred; LoadAndPatch adjusts it again to the exact bitmap size.
            if (displayArea is not null)
            {
                var workArea = displayArea.WorkArea;
                // For example, a 1920x1040 work area gives w = 633.6 and h = 343.2, truncated to
                // 633x343 for the resize.
                w = workArea.Width * Proportion;
                h = workArea.Height * Proportion;
                var appSize = new SizeInt32 { Width = (int)w, Height = (int)h };
                appWindow?.Resize(appSize);
                // The centre is worked out from the work-area size alone: (1920 - 633) / 2 = 643
                // and (1040 - 343) / 2 = 348.
                var appPos = new PointInt32 { X = (workArea.Width - appSize.Width) / 2, Y = (workArea.Height - appSize.Height) / 2 };
                appWindow?.Move(appPos);
            }
            else
            {
                // Without a display area, the window or page size in DIPs is turned into pixels
                // with dpiScale.
                w = (float)(window?.Bounds.Width ?? this.Width) * dpiScale;
                h = (float)(window?.Bounds.Height ?? this.Height) * dpiScale;
                // appWindow is cleared here, but LoadAndPatch resizes the window only when
                // displayArea is not null.
                appWindow = null;
            }

            // The splash content is hidden by setting VisibilityOf to Collapsed when the first
            // navigation is reported.
            AppInitializer.Instance.SN.OnFirstNavigation = () => VisibilityOf = Visibility.Collapsed;

            // The background is opaque black for Dark and opaque white otherwise, filling the
            // bitmap behind the SVG.
            LoadAndPatch(uri, year.ToString(), theme == ElementTheme.Dark ? new SKColor(0, 0, 0, 255) : new SKColor(255, 255, 255, 255), w, h, dpiScale, appWindow, displayArea);
        }

        #endregion

        #region Methods

        private void LoadAndPatch(string uri, string year, SKColor background, float w, float h, float dpiScale, AppWindow? appWindow, DisplayArea displayArea)
        {
            // Подготовка uri.
            var pos = uri.LastIndexOf(@"/");
            uri = uri.Substring(pos + 1);

            // Чтение потока.
            var assembly = Assembly.GetEntryAssembly();
            // The embedded resource name is the entry assembly name, a dot and that file name.
            var source = assembly?.GetManifestResourceStream($"{assembly.GetName().Name}.{uri}");
            var content = default(string);
            // If the resource is missing or empty, the method returns and the unpatched
            // SvgImageSource set by the constructor stays on screen.
            if (source is null) return;
            using (var stream = new StreamReader(source)) content = stream.ReadToEnd();
            if (String.IsNullOrEmpty(content)) return;

            // Поиск и анализ паттерна.
            var re = new Regex(@"\<rect([^\>]*)id=""Progress""([^\>]*)\>");
            var width = string.Empty;
            var height = string.Empty;
            var x = string.Empty;
            var y = string.Empty;
            // Each opening rect tag whose attributes contain id="Progress" is processed; if
            // several match, the last one's size and position remain.
            foreach (Match m in re.Matches(content))
            {
                // The two captured groups are joined, which rebuilds the tag without the
                // id="Progress" text for the attribute searches below.
                var str = m.Result("<rect$1$2>");

                var re1 = new Regex(@"style=""fill:#([a-f0-9]+)""");
                var color = re1.Match(str).Groups[1].Value;
                // An eight-digit colour is read as having a two-digit leading prefix that is
                // skipped, so "ff336699" gives R=0x33, G=0x66, B=0x99; a six-digit colour starts
                // at zero.
                var start = color.Length == 8 ? 2 : 0;
                // Colours shorter than six digits, or no lowercase fill style at all, leave
                // ProgressBrush at its transparent default; any pair that does not parse becomes
                // 0.
                if (color.Length >= 6)
                {
                    var r = Conversions.AsHexByte(color.Substring(0 + start, 2)) ?? (byte)0;
                    var g = Conversions.AsHexByte(color.Substring(0 + start + 2, 2)) ?? (byte)0;
                    var b = Conversions.AsHexByte(color.Substring(0 + start + 4, 2)) ?? (byte)0;
                    ProgressBrush = new SolidColorBrush(Color.FromArgb(255, r, g, b));
                }

                var re2 = new Regex(@"width=""([0-9.]+)""");
                // Each attribute value is the first match in the tag, or an empty string if there
                // is none; empty values later leave the matching property unchanged.
                width = re2.Match(str).Groups[1].Value;
                var re3 = new Regex(@"height=""([0-9.]+)""");
                height = re3.Match(str).Groups[1].Value;
                var re4 = new Regex(@"x=""([0-9.]+)""");
                x = re4.Match(str).Groups[1].Value;
                var re5 = new Regex(@"y=""([0-9.]+)""");
                y = re5.Match(str).Groups[1].Value;

                // The rect is deleted from the SVG text so the drawing does not include it; the
                // bar is shown through the published properties.
                content = content.Remove(m.Index, m.Length);
            }
            // Every "20XX" in the SVG text is replaced with the four-digit year.
            content = content.Replace("20XX", year);

            // Загрузка и конвертация.
            using (var svg = new SKSvg())
            {
                var picture = svg.FromSvg(content);
                
                var kw = w / picture.CullRect.Width;
                var kh = h / picture.CullRect.Height;
                // Without a display area the larger of the two ratios is used, so the picture
                // covers at least w by h.
                var scale = MathF.Max(kw, kh);

                // With a display area, scale is reset to fit the width to Proportion of the work
                // area; for a 600x400 picture on 1920x1040 that is 633.6 / 600 = 1.056.
                if (displayArea is not null)
                {
                    var area = displayArea.WorkArea;
                    scale = area.Width * Proportion / picture.CullRect.Width;
                    // The height is then capped at 95% of the work area: a 600x1200 picture would
                    // give 1267 > 988, so scale becomes 988 / 1200 ≈ 0.823.
                    if (picture.CullRect.Height * scale > area.Height * 0.95f)
                        scale = (area.Height * 0.95f) / picture.CullRect.Height;
                }

                // The picture is rasterised in BGRA sRGB at the same scale on both axes over the
                // opaque background.
                var bitmap = picture.ToBitmap(background, scale, scale, SKColorType.Bgra8888, SKAlphaType.Opaque, SKColorSpace.CreateSrgb());

                // Выход.
                if (bitmap is null) return;
                // The callback receives the ImageSource built from the bitmap; the window and
                // progress updates are done in it, after the image is set.
                BitmapHelper.SetImage(bitmap, s =>
                {
                    // Установка.
                    SVGContent = s;

                    // Перемещение, выравнивание и изменение размера окна.
                    if (displayArea is not null)
                    {
                        var area = displayArea.WorkArea;
                        var appSize = new SizeInt32 { Width = bitmap.Width, Height = bitmap.Height };
                        // The window is resized to the bitmap's pixel size and centred in the work
                        // area, so it matches the rendered image exactly.
                        appWindow.Resize(appSize);
                        var appPos = new PointInt32 { X = (area.Width - appSize.Width) / 2, Y = (area.Height - appSize.Height) / 2 };
                        appWindow.Move(appPos);
                    }

                    // Патч размера прогресса.
                    var scale2 = scale / dpiScale; // Независимая от DPI масштабировка.
                    // Dividing by dpiScale turns SVG units into DIPs: with scale 1.056 at 144 DPI,
                    // scale2 = 0.704, so x = 100 gives a left margin of 70.4.
                    if (!String.IsNullOrEmpty(x) && !String.IsNullOrEmpty(y))
                        ProgressMargin = new Thickness((double)((x.AsFileFloat() ?? 0) * scale2), (double)((y.AsFileFloat() ?? 0) * scale2), 0d, 0d);
                    // Width and height scale the same way; a value that does not parse becomes 0.
                    if (!String.IsNullOrEmpty(width)) ProgressWidth = (width.AsFileFloat() ?? 0) * scale2;
                    if (!String.IsNullOrEmpty(height)) ProgressHeight = (height.AsFileFloat() ?? 0) * scale2;
                });
            }
        }

        #endregion

        #region Sets

        /// <summary>
        /// Устанавливает и сравнивает значение.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="property">Свойство.</param>
        /// <param name="field">Проперти.</param>
        /// <returns>Результат установки.</returns>
        private bool Set<T>(DependencyProperty property, T field)
        {
            // Set returns false without writing when the new value equals the current one; this
            // stops the property-changed callbacks, which assign the property again, from looping.
            var oldField = (T)GetValue(property);
            if (EqualityComparer<T>.Default.Equals(field, oldField))
                return false;
            SetValue(property, field);
            return true;
        }

        #endregion

        #region DllImport

        /// <summary>
        /// Возвращает DPI окна.
        /// </summary>
        /// <param name="hWnd">Дескриптор окна.</param>
        /// <returns>DPI окна.</returns>
        [DllImport("User32.dll")]
        static extern uint GetDpiForWindow(IntPtr hWnd);

        #endregion

        #region DependencyProperty

        #region SVGContent

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty SVGContentProperty =
            DependencyProperty.Register(nameof(SVGContent), typeof(ImageSource), typeof(SplashScreen), new PropertyMetadata(null, new PropertyChangedCallback(
                (o, args) =>
                {
                    // The callback assigns the new value back through the property; Set sees it as
                    // equal and does not write it again.
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.SVGContent = (ImageSource)args.NewValue;
                })));

        #endregion

        #region ProgressBrush

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register(nameof(ProgressBrush), typeof(Brush), typeof(SplashScreen), new PropertyMetadata(new SolidColorBrush(Colors.Transparent), new PropertyChangedCallback(
                (o, args) =>
                {
                    // The default brush is transparent, so no bar colour shows until a valid fill
                    // is found.
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.ProgressBrush = (Brush)args.NewValue;
                })));

        #endregion

        #region ProgressMargin

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty ProgressMarginProperty =
            DependencyProperty.Register(nameof(ProgressMargin), typeof(Thickness), typeof(SplashScreen), new PropertyMetadata(new Thickness(0d, 0d, 0d, 0d), new PropertyChangedCallback(
                (o, args) =>
                {
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.ProgressMargin = (Thickness)args.NewValue;
                })));

        #endregion

        #region ProgressWidth

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty ProgressWidthProperty =
            DependencyProperty.Register(nameof(ProgressWidth), typeof(double), typeof(SplashScreen), new PropertyMetadata(100d, new PropertyChangedCallback(
                (o, args) =>
                {
                    // The width defaults to 100 until a Progress rect supplies a width.
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.ProgressWidth = (double)args.NewValue;
                })));

        #endregion

        #region ProgressHeight

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty ProgressHeightProperty =
            DependencyProperty.Register(nameof(ProgressHeight), typeof(double), typeof(SplashScreen), new PropertyMetadata(10d, new PropertyChangedCallback(
                (o, args) =>
                {
                    // The height defaults to 10 until a Progress rect supplies a height.
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.ProgressHeight = (double)args.NewValue;
                })));

        #endregion

        #region VisibilityOf

        /// <summary>
        /// Идентификатор свойства.
        /// </summary>
        public static readonly DependencyProperty VisibilityOfProperty =
            DependencyProperty.Register(nameof(VisibilityOf), typeof(Visibility), typeof(SplashScreen), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(
                (o, args) =>
                {
                    // VisibilityOf starts as Visible and becomes Collapsed through the
                    // first-navigation callback set in the constructor.
                    if (null == (o as SplashScreen)) return;
                    var control = (SplashScreen)o;
                    control.VisibilityOf = (Visibility)args.NewValue;
                })));

        #endregion

        #endregion
    }
}
