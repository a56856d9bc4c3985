/*
 * Binds one renderer to UI properties and commands. Visibility, opacity and the six style toggles
 * all funnel into SetIsVisibleAsync, which sends one complete Style built from the current
 * property values to the renderer. Changes made on the renderer come back through its opacity and
 * rendering-style notifications, which copy renderer values into the properties. An expander flag
 * drives the arrow glyph and the height of secondary rows, and the color command hands this object
 * to the view model.
 */
using System;
using System.Threading.Tasks;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Windows.UI;
using Microsoft.UI.Xaml;

namespace Dental.CAD.Models
{
    public class InteractableObject : PropertyChangedBase
    {
        /// <summary>
        /// Set while a style refresh is being awaited. Any SetIsVisibleAsync call arriving in that
        /// time returns at once and is dropped, not queued, so values pushed back from the renderer
        /// cannot start a second refresh.
        /// </summary>
        private bool _preventSetting;

        /// <summary>
        /// Path data for the expander glyph: a downward-pointing triangle while options are shown,
        /// and a triangle whose apex points toward +x while they are hidden.
        /// </summary>
        private const string DownArrow = "M 0 0 L 4 0 L 2 2 Z";
        private const string LeftArrow = "M 0 0 L 2 2 L 0 4 Z";

        private readonly string _name;
        private readonly RendererBase _renderer;
        /// <summary>
        /// Cached opacity that SetIsVisibleAsync sends when no new value is passed. It is refreshed
        /// by the renderer's opacity notification and by every call that passes a value.
        /// </summary>
        private float _opacity;

        private readonly MeshViewerMainViewModel _vm;

        /// <summary>
        /// The opacity commands move in steps of 0.1. Results within 0.001 of zero are snapped to
        /// exactly 0, so float drift from repeated steps still ends at 0.
        /// </summary>
        private const float OpacityStep = 0.1f;
        private const float OpacityMargin = 0.001f;

        public readonly UIPropertyS<bool> IsVisible;
        public readonly UIPropertyC<string> Opacity;
        public readonly AsyncUIPropertyS<bool> ShowFilledMesh;
        public readonly AsyncUIPropertyS<bool> ShowWireframe;
        public readonly AsyncUIPropertyS<bool> ShowPointCloud;
        public readonly AsyncUIPropertyS<bool> ShowOutline;
        public readonly AsyncUIPropertyS<bool> FlatShading;
        public readonly AsyncUIPropertyS<bool> ScalePointCloud;

        public readonly UIPropertyS<bool> ShowExOptions;

        public readonly UIPropertyS<double> SizeOfSecondaryRowsDouble;
        public readonly UIPropertyS<GridLength> SizeOfSecondaryRows;

        public readonly UIPropertyC<string> Arrow;

        public readonly UIPropertyS<Color> OverriddenColor;

        public InteractableObject(string name, RendererBase renderer, MeshViewerMainViewModel vm)
        {
            ShowExOptions = new(UID(nameof(ShowExOptions)), null);

            _name = name;
            _renderer = renderer;

            // Seeded from the renderer. A change maps to opacity 1 or 0, so hiding and then
            // showing an object at 0.4 brings it back at 1, not 0.4.
            IsVisible = new(UID(nameof(IsVisible)), new UIPropertyCA<bool>(OnIsVisibleChanged, null, _renderer.IsVisible, null, null));

            // Read-only text showing the renderer's opacity as a whole percentage, e.g. 0.35 shown
            // as 35%.
            Opacity = new(UID(nameof(Opacity)), UIAutoCompute.Get<string, float>(_renderer.ExtOpacity, static f => f.ToString("P0")), false);

            _vm = vm;

            _renderer.NotifyOnOpacityChange += delegate (object sender, EventArgs args)
            {
                _opacity = _renderer.Opacity;
                IsVisible.Set(_renderer.IsVisible, false, false, true);
            };

            // Copies all six style flags back from the renderer on a thread-pool task that is not
            // awaited. The property fields are read when the handler runs, not when it is
            // attached.
            _renderer.NotifyOnRenderingStyleChange += delegate (object sender, EventArgs args)
            {
                Task.Run(async () =>
                {
                    await ShowFilledMesh.SetAsync(_renderer.ShowFilledMesh, false, false, true);
                    await ShowWireframe.SetAsync(_renderer.ShowWireframe, false, false, true);
                    await ShowPointCloud.SetAsync(_renderer.ShowPointCloud, false, false, true);
                    await ShowOutline.SetAsync(_renderer.ShowOutline, false, false, true);
                    await FlatShading.SetAsync(_renderer.FlatShading, false, false, true);
                    await ScalePointCloud.SetAsync(_renderer.ScalePointCloud, false, false, true);
                });
            };

            // Each toggle starts from the renderer's current flag. On change, it re-sends the
            // whole style with the cached opacity, because OnStyleChangedAsync passes no value.
            ShowFilledMesh = new(UID(nameof(ShowFilledMesh)), new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, renderer.ShowFilledMesh, null, false, null));

            ShowWireframe = new(UID(nameof(ShowWireframe)), new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, renderer.ShowWireframe, null, false, null));

            ShowPointCloud = new(
                UID(nameof(ShowPointCloud)),
                new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, _renderer.ShowPointCloud, null, false, null));

            ShowOutline = new(UID(nameof(ShowOutline)), new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, renderer.ShowOutline, null, false, null));

            FlatShading = new(UID(nameof(FlatShading)), new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, renderer.FlatShading, null, false, null));

            ScalePointCloud = new(
                UID(nameof(ScalePointCloud)),
                new AsyncUIPropertyCA<bool>(OnStyleChangedAsync, null, renderer.ScalePointCloud, null, false, null));

            // Reads the mesh color once, at construction.
            OverriddenColor = new(UID(nameof(OverriddenColor)), new UIPropertyCA<Color>(null, GetMeshColor(), null, null));

            _opacity = _renderer.Opacity;

            // These disable the commands at the limits: decrease only while opacity is above 0,
            // increase only while it is below 1.
            Property<bool> canDecrease = new(AutoCompute.Get<bool, float>(_renderer.ExtOpacity, static f => f > 0));
            Property<bool> canIncrease = new(AutoCompute.Get<bool, float>(_renderer.ExtOpacity, static f => f < 1));

            DecreaseOpacityCmd = new AsyncRelayCommand(RCCA("DecreaseOpacityCmd", false, false, false, false), new AsyncRelayCommand.CA(true, canDecrease), DecreaseOpacityImplAsync);
            IncreaseOpacityCmd = new AsyncRelayCommand(RCCA("IncreaseOpacityCmd", false, false, false, false), new AsyncRelayCommand.CA(true, canIncrease), IncreaseOpacityImplAsync);
            ArrowCmd = new RelayCommand(RCCA("ArrowCmd", false, false, false, false), null, ToggleExOptions);
            SetColorCmd = new AsyncRelayCommand(RCCA("SetColorCmd", false, false, false, false), null, OpenColorSettingsAsync);

            // Expanding gives secondary rows 24 pixels of height and collapsing gives 0, so they
            // disappear from the grid.
            SizeOfSecondaryRowsDouble = new(
                UID(nameof(SizeOfSecondaryRowsDouble)),
                UIAutoCompute.Get<double, bool>(ShowExOptions, static o => o ? 24 : 0));

            SizeOfSecondaryRows = new(
                UID(nameof(SizeOfSecondaryRows)),
                UIAutoCompute.Get<GridLength, double>(SizeOfSecondaryRowsDouble, static d => new(d)));

            Arrow = new(UID(nameof(Arrow)), UIAutoCompute.Get<string, bool>(ShowExOptions,
                static o => o ? DownArrow : LeftArrow), false);
        }

        public string Name => _name;

        private async Task SetIsVisibleAsync(float? value = null)
        {
            if (_preventSetting) return;

            _preventSetting = true;

            if (value.HasValue)
            {
                _opacity = value.Value;
            }

            await _renderer.RefreshToStyle(new Dental.VisLibPP.XMLUtils.Style
            {
                Opacity = _opacity,
                ShowFilledMesh = ShowFilledMesh.Value,
                ShowWireframe = ShowWireframe.Value,
                ShowPointCloud = ShowPointCloud.Value,
                ShowOutline = ShowOutline.Value,
                FlatShading = FlatShading.Value,
                ScalePointCloud = ScalePointCloud.Value
            }, false);

            _preventSetting = false;
        }

        public RendererBase Renderer => _renderer;

        public IRelayCommand DecreaseOpacityCmd
        {
            get;
        }

        private async Task DecreaseOpacityImplAsync()
        {
            // Example: from 0.05, 0.05 - 0.1 = -0.05 falls below the margin, so opacity becomes 0
            // rather than negative.
            float o = _renderer.Opacity - OpacityStep;
            if (o < OpacityMargin) o = 0;

            await SetIsVisibleAsync(o);
        }

        public IRelayCommand IncreaseOpacityCmd
        {
            get;
        }

        private async Task IncreaseOpacityImplAsync()
        {
            float o = _renderer.Opacity + OpacityStep;
            // Example: from 0.95, 1.05 is clamped to 1. Likewise, a sum that float rounding leaves
            // just above 0.999 is snapped to 1.
            if (o > 0.999f) o = 1f;

            await SetIsVisibleAsync(o);
        }

        public IRelayCommand ArrowCmd
        {
            get;
        }

        public IRelayCommand SetColorCmd
        {
            get;
        }

        public Color GetMeshColor()
        {
            // The null-conditional chain yields null when there is no renderer, material or front
            // diffuse color, and that case produces opaque black.
            Vortice.Mathematics.Color3? allColor = Renderer?.BaseMaterial?.DiffuseFront;

            // Channels in 0..1 are scaled and truncated to bytes, e.g. 0.5 becomes 127.
            Color colorOut = allColor is null
                ? Color.FromArgb(255, 0, 0, 0)
                : Color.FromArgb(255, (byte)(allColor.Value.R * 255f), (byte)(allColor.Value.G * 255f), (byte)(allColor.Value.B * 255f));

            return colorOut;
        }

        /// <summary>
        /// Identity follows the wrapped renderer, so two wrappers of the same renderer compare
        /// equal and hash alike.
        /// </summary>
        public override bool Equals(object obj) => obj is InteractableObject o && ReferenceEquals(_renderer, o._renderer);
        public override int GetHashCode() => _renderer.GetHashCode();

        /// <summary>
        /// FireAndForget means the property change does not wait for the renderer refresh to
        /// finish.
        /// </summary>
        private void OnIsVisibleChanged(bool enforce, bool code, UIPropertyBase<bool> self) => AsyncTasks.FireAndForget(SetIsVisibleAsync(self.Value ? 1f : 0f));
        private Task OnStyleChangedAsync(bool enforce, AsyncUIPropertyBase<bool> self) => SetIsVisibleAsync();
        private void ToggleExOptions() => ShowExOptions.Set(!ShowExOptions.Value, false, true, true);
        private Task OpenColorSettingsAsync() => _vm.OpenColorSettingsForAsync(this);
    }
}
