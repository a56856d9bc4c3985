/*
 * Derives a wizard width and button widths from the main tab's wizard width, or from a linked
 * ExpandTabVM's width once LinkTabVM has been called. WizardWidth is that width minus 24, never
 * below 100, and each ButtonNWidth splits it among N buttons after taking 12 per gap plus 1. All
 * values are auto-computed, so they follow changes to the source widths or to the linked tab.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using System;

namespace Dental.CAD.ViewModels
{
    public abstract class SizeableVMBase : ViewModelBase
    {
        public readonly UIPropertyS<double> WizardWidth;

        public UIPropertyS<double> Button1Width { get; }
        public UIPropertyS<double> Button2Width { get; }
        public UIPropertyS<double> Button3Width { get; }
        public UIPropertyS<double> Button4Width { get; }
        public UIPropertyS<double> Button5Width { get; }

        private readonly Property<ExpandTabVM> _tab;
        private readonly Property<double?> _tabWidth;

        protected SizeableVMBase()
        {
            _tab = new Property<ExpandTabVM>();
            // Null while no tab is linked or while the tab's width has no value, and null makes
            // WizardWidth fall back to the main tab.
            _tabWidth = new Property<double?>(TypeSafeChain.Get<double?>(c => _tab.ChainValue(c)?.WizardWidth.ChainValueOrNull(c)));
            // Main tab at 424 with no linked tab gives 424 - 24 = 400; a linked width of 110 gives
            // 86, which is raised to 100.
            WizardWidth = new UIPropertyS<double>(UID("WizardWidth"), UIAutoCompute.Get(App.Current.MainViewModel!.MainTab.WizardWidth, _tabWidth, (ww, tabW) => Math.Max(100, tabW.GetValueOrDefault(ww) - 24)));
            Button1Width = new UIPropertyS<double>(UID("Button1Width"), UIAutoCompute.Get(WizardWidth, ww => ww));
            Button2Width = new UIPropertyS<double>(UID("Button2Width"), UIAutoCompute.Get(WizardWidth, ww => (ww - 12 - 1) / 2));
            // With WizardWidth 400: (400 - 24 - 1) / 3 = 125 per button.
            Button3Width = new UIPropertyS<double>(UID("Button3Width"), UIAutoCompute.Get(WizardWidth, ww => (ww - 24 - 1) / 3));
            Button4Width = new UIPropertyS<double>(UID("Button4Width"), UIAutoCompute.Get(WizardWidth, ww => (ww - 36 - 1) / 4));
            Button5Width = new UIPropertyS<double>(UID("Button5Width"), UIAutoCompute.Get(WizardWidth, ww => (ww - 48 - 1) / 5));
        }

        public void LinkTabVM(ExpandTabVM tab)
        {
            _tab.Set(tab);
        }
    }
}
