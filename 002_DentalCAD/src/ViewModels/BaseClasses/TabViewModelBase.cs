/*
 * Base for tab view models that exposes the tab's icon, tooltip key, visibility, selection and
 * licensing as UI properties. It derives brush resource keys and button widths from other
 * properties. WizardWidth starts at the main view model's widget width minus 18, and ViewportCmd
 * later replaces it with the measured viewport width. Five button widths recompute automatically
 * whenever WizardWidth changes. Each brush key joins a resource name, chosen by Selected, with the
 * current theme after a "#".
 */
using Dental.CAD.Manager;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.Foundation;

namespace Dental.CAD.ViewModels.BaseClasses
{
    public abstract class TabViewModelBase : ViewModelBase
    {
        public readonly UIPropertyC<MainViewModel> Root;
        public readonly UIPropertyC<string> TabIcon;
        public readonly UIPropertyC<string> TabTooltipKey;
        public readonly UIPropertyS<bool> Visible;
        public readonly UIPropertyS<bool> Selected;
        public readonly UIPropertyS<bool> Licensed;
        public readonly UIPropertyC<string> TextBrush;
        public readonly UIPropertyC<string> IndicatorBrush;
        public readonly UIPropertyC<string> BackgroundBrush;
        public readonly UIPropertyS<double> WizardWidth;

        protected TabViewModelBase(MainViewModel root, UIPropertyCA<string> tabIconCa, UIPropertyCA<bool> licensedCa)
        {
            ViewportCmd = new RelayCommand<Size>(RCCA(nameof(ViewportCmd)), null, ViewportImpl);

            TabTooltipKey = new UIPropertyC<string>(UID(nameof(TabTooltipKey)), new UIPropertyCA<string>(null, string.Empty));
            // For example, a widget width of 300 gives an initial WizardWidth of 282.
            WizardWidth = new UIPropertyS<double>(UID(nameof(WizardWidth)), new UIPropertyCA<double>(null, App.Current.MainViewModel.WidgetsWidth.Value - 18));
            // One button takes the full wizard width.
            Button1Width = new UIPropertyS<double>(UID(nameof(Button1Width)), UIAutoCompute.Get(WizardWidth, (ww) => ww));
            // For N buttons, 12 is subtracted for each button after the first, plus 1 more, and
            // the rest is divided by N and floored. With a WizardWidth of 282: two buttons give
            // floor(269/2) = 134, three give floor(257/3) = 85, four give floor(245/4) = 61, and
            // five give floor(233/5) = 46.
            Button2Width = new UIPropertyS<double>(UID(nameof(Button2Width)), UIAutoCompute.Get(WizardWidth, (ww) => Math.Floor((ww - 12 - 1) / 2)));
            Button3Width = new UIPropertyS<double>(UID(nameof(Button3Width)), UIAutoCompute.Get(WizardWidth, (ww) => Math.Floor((ww - 24 - 1) / 3)));
            Button4Width = new UIPropertyS<double>(UID(nameof(Button4Width)), UIAutoCompute.Get(WizardWidth, (ww) => Math.Floor((ww - 36 - 1) / 4)));
            Button5Width = new UIPropertyS<double>(UID(nameof(Button5Width)), UIAutoCompute.Get(WizardWidth, (ww) => Math.Floor((ww - 48 - 1) / 5)));

            Root = new UIPropertyC<MainViewModel>(UID(nameof(Root)), new UIPropertyCA<MainViewModel>(null, root));
            TabIcon = new UIPropertyC<string>(UID(nameof(TabIcon)), tabIconCa);
            Licensed = new UIPropertyS<bool>(UID(nameof(Licensed)), licensedCa);
            Visible = new UIPropertyS<bool>(UID(nameof(Visible)), new UIPropertyCA<bool>(null, true));
            Selected = new UIPropertyS<bool>(UID(nameof(Selected)), null);

            string textSelectedBrush = "SystemControlForegroundAccentBrush";
            string textUnselectedBrush = "SystemControlForegroundBaseHighBrush";

            string backgroundSelectedBrush = "SystemChromeMediumLowColor";
            string backgroundUnselectedBrush = "SystemChromeMediumColor";

            string transparent = "Transparent";

            // If Selected is true and the theme's string form is Dark, the key is
            // "SystemControlForegroundAccentBrush#Dark". Any change to Selected or RequestedTheme
            // recomputes it.
            TextBrush = new UIPropertyC<string>(UID(nameof(TextBrush)), UIAutoCompute.Get(Selected, RequestedTheme, (s, t) => ((s) ? textSelectedBrush : textUnselectedBrush) + "#" + t.ToString()));
            // The indicator shares the accent key when selected and becomes "Transparent"
            // otherwise, so only the selected tab shows it.
            IndicatorBrush = new UIPropertyC<string>(UID(nameof(IndicatorBrush)), UIAutoCompute.Get(Selected, RequestedTheme, (s, t) => ((s) ? textSelectedBrush : transparent) + "#" + t.ToString()));
            // The background toggles between the two chrome color keys, with the same theme
            // suffix.
            BackgroundBrush = new UIPropertyC<string>(UID(nameof(BackgroundBrush)), UIAutoCompute.Get(Selected, RequestedTheme, (s, t) => ((s) ? backgroundSelectedBrush : backgroundUnselectedBrush) + "#" + t.ToString()));
        }

        public override bool NeedsThemeUpdates => true;
        public virtual bool Focusable => true;

        public UIPropertyS<double> Button1Width { get; }
        public UIPropertyS<double> Button2Width { get; }
        public UIPropertyS<double> Button3Width { get; }
        public UIPropertyS<double> Button4Width { get; }
        public UIPropertyS<double> Button5Width { get; }
        public IRelayCommand ViewportCmd { get; }
        private void ViewportImpl(Size s)
        {
            // Zero or negative widths are ignored, so WizardWidth and every button width keep
            // their previous values.
            if (s.Width <= 0) return;
            WizardWidth.Set(s.Width);
        }
    }
}
