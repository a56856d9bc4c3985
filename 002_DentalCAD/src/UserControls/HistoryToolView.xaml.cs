/*
 * Declares an abstract control base typed to HistoryWidgetViewModel, and a XAML-backed history
 * tool view that hands its component setup to the base class through the InitComponents override.
 */
#region

using System.Diagnostics.CodeAnalysis;

using Dental.CAD.History;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Converters;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;

using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using Nito.AsyncEx;

#endregion


namespace Dental.CAD.UserControls
{
    public abstract class HistoryWidgetT : TypedUserControl<HistoryWidgetViewModel>
    {
        #region constructors

        /// <summary>
        /// Passes two false flags to the typed base constructor, which defines what they control.
        /// </summary>
        protected HistoryWidgetT()
            : base(false, false) {}

        #endregion
    }


    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public sealed partial class HistoryToolView : HistoryToolViewT
    {
        #region override methods

        /// <summary>
        /// Routes the base class's component-setup hook to InitializeComponent, which is generated
        /// from this partial class's XAML.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();

        #endregion
    }
}
