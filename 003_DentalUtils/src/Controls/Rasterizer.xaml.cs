/*
 * Renders its own presented content once into a bitmap and stores it in a process-wide cache under
 * a string key, so other controls can show the picture without rebuilding the visual tree.
 * Rendering starts when the control is loaded, and only if a key, a positive width and height and
 * a framework-element sub-content are all set by then. The async render ends in a
 * SoftwareBitmapSource kept in the static dictionary, while its SoftwareBitmap is also kept in a
 * bag so that Clear can dispose it. Get is the read side used by presenters.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Dental.Utils.Controls {
	public partial class Rasterizer : UserControl {
		public static readonly DependencyProperty RasterizationWidthProperty = DependencyProperty.Register("RasterizationWidth", typeof(int), typeof(Rasterizer), new PropertyMetadata(0, (d, e) => { if (d is not Rasterizer r) return; r.RasterizationWidth = (int)e.NewValue; }));
		public static readonly DependencyProperty RasterizationHeightProperty = DependencyProperty.Register("RasterizationHeight", typeof(int), typeof(Rasterizer), new PropertyMetadata(0, (d, e) => { if (d is not Rasterizer r) return; r.RasterizationHeight = (int)e.NewValue; }));
		public static readonly DependencyProperty RasterizationKeyProperty = DependencyProperty.Register("RasterizationKey", typeof(string), typeof(Rasterizer), new PropertyMetadata(null, (d, e) => { if (d is not Rasterizer r) return; r.RasterizationKey = (string)e.NewValue; }));
		public static readonly DependencyProperty SubContentProperty = DependencyProperty.Register("SubContent", typeof(UIElement), typeof(Rasterizer), new PropertyMetadata(null, (d, e) => { if (d is not Rasterizer r) return; r.SubContent = (UIElement)e.NewValue; }));

		public Rasterizer() {
			this.InitializeComponent();
			// Rendering waits for Loaded because the presenter must be in the live visual tree
			// before RenderTargetBitmap can capture it.
			this.Loaded += (_, __) => ProcessNoWait();
		}
		public int RasterizationWidth {
			get => (int)this.GetValue(RasterizationWidthProperty);
			set => this.SetValue(RasterizationWidthProperty, value);
		}
		public int RasterizationHeight {
			get => (int)this.GetValue(RasterizationHeightProperty);
			set => this.SetValue(RasterizationHeightProperty, value);
		}
		public string RasterizationKey {
			get => (string)this.GetValue(RasterizationKeyProperty);
			set => this.SetValue(RasterizationKeyProperty, value);
		}
		public UIElement SubContent {
			get => this.GetValue(SubContentProperty) as UIElement;
			set => this.SetValue(SubContentProperty, value);
		}
		private async void ProcessNoWait() {
			string key = this.RasterizationKey;
			if (string.IsNullOrWhiteSpace(key)) return;
			// A key that is already cached is not rendered again, so the first control to finish
			// for a key decides the stored image.
			if (Cache.TryGetValue(key, out _)) return;
			int width = this.RasterizationWidth, height = this.RasterizationHeight;
			if (width <= 0 || height <= 0) return;
			UIElement subContent = this.SubContent;
			if (subContent is not FrameworkElement fe) return;
			SoftwareBitmapSource sbs = new SoftwareBitmapSource();
			RenderTargetBitmap rtb = new RenderTargetBitmap();
			// The element rendered is the XAML presenter, not SubContent itself; SubContent only
			// has to be a FrameworkElement for rendering to go ahead.
			await rtb.RenderAsync(SubPresenter, width, height);
			IBuffer buffer = await rtb.GetPixelsAsync();
			// The copy uses rtb.PixelWidth and PixelHeight, not the requested size, so the buffer
			// length matches the pixels actually produced.
			SoftwareBitmap bitmap = SoftwareBitmap.CreateCopyFromBuffer(buffer, BitmapPixelFormat.Bgra8, rtb.PixelWidth, rtb.PixelHeight, BitmapAlphaMode.Premultiplied);
			await sbs.SetBitmapAsync(bitmap);
			// If another control added the same key during the awaits, TryAdd leaves the earlier
			// entry, yet this bitmap is still tracked for disposal below.
			Cache.TryAdd(key, sbs);
			Disposals.Add(bitmap);
		}
		public static void Clear() {
			while (Disposals.TryTake(out SoftwareBitmap bm)) bm.Dispose();
			Cache.Clear();
		}
		/// <summary>
		/// Returns null for an unknown key; a null key would make the dictionary throw.
		/// </summary>
		public static SoftwareBitmapSource Get(string key) => Cache.TryGetValue(key, out SoftwareBitmapSource value) ? value : null;

		private static readonly ConcurrentDictionary<string, SoftwareBitmapSource> Cache = new ConcurrentDictionary<string, SoftwareBitmapSource>();
		private static readonly ConcurrentBag<SoftwareBitmap> Disposals = new ConcurrentBag<SoftwareBitmap>();
	}
}
