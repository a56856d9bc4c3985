using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;

#if WPF
using System.Windows.Controls;
#else
using Microsoft.UI.Xaml.Controls;
#endif

namespace Dental.CAD.Views.LibEd;

// T stands for "typed"
public abstract class TeethSelectionSideControlT : TypedUserControl<TeethSelectionVM>;

#if WPF
public partial class TeethSelectionSideControl : TeethSelectionSideControlT
#else
public sealed partial class TeethSelectionSideControl : TeethSelectionSideControlT
#endif
{
    protected override void InitComponents() => InitializeComponent();
}
