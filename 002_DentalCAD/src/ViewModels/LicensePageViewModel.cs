/*
 * Backs the license page with one command, created in the constructor, that ends the application
 * at once through AppLifetime.EmergencyTermination.
 */
using D = Dental.Utils;
using VL = Dental.VisLib;
using System;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Renderers;
using Type = System.Type;
using Dental.Utils;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels
{
    public class LicensePageViewModel : ViewModelBase
    {
        public LicensePageViewModel()
        {
            CloseApplicationCommand = new RelayCommand(RCCA(), null, CloseApplication);
        }

        private void CloseApplication()
        {
            AppLifetime.EmergencyTermination();
        }

        #region Close Application
        public IRelayCommand CloseApplicationCommand { get; private set; }
        #endregion
    }
}
