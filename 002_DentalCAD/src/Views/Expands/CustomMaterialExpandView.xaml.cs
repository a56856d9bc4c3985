/*
 * Closes TypedUserControl over the CustomMaterialExpand view model in a non-generic abstract
 * class, which gives a XAML view a base type it can name.
 */
using Dental.CAD.ViewModels.Expands;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace Dental.CAD.Views.Expands;

public abstract class CustomMaterialExpandViewT : Utils.Controls.TypedUserControl<CustomMaterialExpand> { protected CustomMaterialExpandViewT() : base(false,false) { }}
