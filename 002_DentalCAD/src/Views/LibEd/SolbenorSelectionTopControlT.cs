using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;

#if WPF
using System.Windows.Controls;
#else
using Microsoft.UI.Xaml.Controls;
#endif

namespace Dental.CAD.Views.LibEd;

public abstract class SolbenorSelectionTopControlT : TypedUserControl<SolbenorSelectionVM>;

#if WPF
public partial class SolbenorSelectionTopControl : SolbenorSelectionTopControlT
#else
public sealed partial class SolbenorSelectionTopControl : SolbenorSelectionTopControlT
#endif
{
    protected override void InitComponents() => InitializeComponent();
}
