/*
 * Pairs a XAML view with SolbeNoretupViewModel through a closed, non-generic TypedUserControl base
 * that passes false for both base constructor flags.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;

namespace Dental.CAD.Views
{
    public abstract class SolbeNoretupViewT : TypedUserControl<SolbeNoretupViewModel> { protected SolbeNoretupViewT() : base(false, false) { } }


    public sealed partial class SolbeNoretupView : SolbeNoretupViewT
    {
        #region To Be Overriden
        /// <summary>
        /// Loads the XAML-generated layout of this partial class.
        /// </summary>
        protected override void InitComponents() => this.InitializeComponent();
        #endregion  
    }
}
