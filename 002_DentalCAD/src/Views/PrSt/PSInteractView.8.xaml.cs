using Dental.CAD.Logic.PrSt;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSInteractView : PSInteractViewT
    {
    }
       
}
