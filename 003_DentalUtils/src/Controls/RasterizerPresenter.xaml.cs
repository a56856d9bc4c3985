/*
 * Shows a cached bitmap from Rasterizer by key. The lookup happens each time the key is set
 * through the wrapper property, so a key set before its rasterizer has finished leaves the image
 * null and it is not looked up again.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls {
	public partial class RasterizerPresenter : UserControl {
		public static readonly DependencyProperty RasterizationKeyProperty = DependencyProperty.Register("RasterizationKey", typeof(string), typeof(RasterizerPresenter), new PropertyMetadata(null, (d, e) => { if (d is not RasterizerPresenter r) return; r.RasterizationKey = (string)e.NewValue; }));

		public RasterizerPresenter() {
			this.InitializeComponent();
		}
		public string RasterizationKey {
			get => (string)this.GetValue(RasterizationKeyProperty);
			set {
				this.SetValue(RasterizationKeyProperty, value);
				this.Process();
			}
		}
		private void Process() {
			string key = this.RasterizationKey;
			if (string.IsNullOrWhiteSpace(key)) return;
			// Target is the image element from the XAML; a missing cache entry sets its source to
			// null.
			this.Target.Source = Rasterizer.Get(key);
		}
	}
}
