using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.Controls;

#if WPF
using System.Windows.Controls;
#else
using Microsoft.UI.Xaml.Controls;
#endif

namespace Dental.CAD.Views.LibEd;

public abstract class TeethSelectionTopControlT : TypedUserControl<TeethSelectionVM>;
