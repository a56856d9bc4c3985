using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.Views.PrSt
{
  /// <summary>
  /// This class serves as the base for the XAML definition file
  /// (which is the normal, typical base class for any user control).
  /// </summary>
  public abstract class PSSetupControlViewT
                   : TypedUserControl< PSSetupControl >
  {
    //-------------------------------------------------------------------

    protected
    PSSetupControlViewT()
      : base(init: false, initOnSwitch: false)
    {} // Constructor
  } // class PSSetupControlViewT
} // namespace Dental.CAD.Views.PrSt
