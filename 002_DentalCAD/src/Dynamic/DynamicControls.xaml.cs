using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;

using Dental.Utils.ExtensionMethods;
using Dental.CAD.Views;
using Dental.Utils.Controls;
using Dental.Utils.WorkTypes.Enums;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.WorkTypes.Enums;
using Dental.VisLibPP.BusinessLogic;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;
using Dental.CAD.Base;

namespace Dental.CAD.Dynamic
{
    internal partial class DynamicControls: ResourceDictionary
    {
    }
}
