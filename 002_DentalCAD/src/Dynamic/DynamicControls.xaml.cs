using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;

using Dental.CAD.Views;
using Dental.Utils.Controls;
using Dental.Utils.WorkTypes.Json;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;

namespace Dental.CAD.Dynamic
{
    internal partial class DynamicControls: ResourceDictionary
    {
        // App.xaml merges this dictionary; its templates load with it.
        public DynamicControls() => InitializeComponent();
    }
}
