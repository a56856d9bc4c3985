/*
 * Declares an abstract base that closes TypedUserControl over WorktypeDefinitionParametersVM,
 * passing false for both constructor arguments.
 */
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Dental.Utils.UserControls;

public abstract class ParametersControlT : TypedUserControl<WorktypeDefinitionParametersVM> { protected ParametersControlT() : base(false, false) {} }
