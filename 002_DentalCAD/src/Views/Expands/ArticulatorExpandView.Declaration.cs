using Dental.Utils;
using Dental.Utils.Controls;
using Dental.VisLib.Articulator;
using Microsoft.UI.Text;


namespace Dental.CAD.Views.Expands
{
    public sealed partial class ArticulatorExpandView
    {

    }

}
