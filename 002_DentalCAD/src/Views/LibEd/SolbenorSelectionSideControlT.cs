using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;

#if WPF
using System.Windows.Controls;
#else
using Microsoft.UI.Xaml.Controls;
#endif

namespace Dental.CAD.Views.LibEd;

// T stands for "typed"
public abstract class SolbenorSelectionSideControlT : TypedUserControl<SolbenorSelectionVM>;

#if WPF
public partial class SolbenorSelectionSideControl : SolbenorSelectionSideControlT
#else
public sealed partial class SolbenorSelectionSideControl : SolbenorSelectionSideControlT
#endif
{
    protected override void InitComponents() => InitializeComponent();
}
