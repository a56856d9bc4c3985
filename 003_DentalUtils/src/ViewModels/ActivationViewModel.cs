/*
 * Drives a scanner control for activation: a scan puts its text into ActivationCode and stops
 * scanning, and HasScanner follows whether a ScannerControl is attached. Each constructor creates
 * Scanner before calling ActivateConnection, which reads it.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.UserControls;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
    public class ActivationViewModel : ActivationViewModelBase
    {
        public readonly Property<ScannerControl?> Scanner;

        protected override void StartScanImpl()
        {
            var scanner = this.Scanner.Value;
            // Skipped when no scanner is attached or one is already analyzing, so a repeated start
            // does not restart it.
            if(null != scanner && !scanner.IsAnalyzing)
            {
                scanner.StartScanning(x =>
                {
                    this.ActivationCode.Set(x.Text);
                    this.StopScan();
                });
            }
        }

        protected override void StopScanImpl()
        {
            var scanner = this.Scanner.Value;
            if (null != scanner && scanner.IsAnalyzing)
            {
                scanner.StopScanning();
            }
        }

        public ActivationViewModel()
            : base()
        {
            this.Scanner = new Property<ScannerControl?>(null);
            this.ActivateConnection();
        }

        public ActivationViewModel(Action onActivated, Action onDeactivated)
            : base(onActivated, onDeactivated)
        {
            this.Scanner = new Property<ScannerControl?>(null);
            this.ActivateConnection();
        }

        public ActivationViewModel(Func<Task> onSuccessAsync)
            : base(onSuccessAsync)
        {
            this.Scanner = new Property<ScannerControl?>(null);
            this.ActivateConnection();
        }

        private void ActivateConnection()
        {
            // HasScanner is set one way from a computed value that is true while Scanner holds a
            // control; assigning null makes it false.
            new PropertyOneWaySetter<bool>(new Property<bool>(AutoCompute.Get(this.Scanner, s => s != null)), this.HasScanner);
        }
    }

}
