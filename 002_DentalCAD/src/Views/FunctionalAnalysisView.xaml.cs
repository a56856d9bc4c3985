/*
 * Binds the functional analysis view's XAML to FunctionalAnalysisViewModel through the
 * TypedUserControl base.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class FunctionalAnalysisViewT : TypedUserControl<FunctionalAnalysisViewModel>
{
   /// <summary>
   /// Both base flags, init and initOnSwitch, are passed as false.
   /// </summary>
   protected FunctionalAnalysisViewT() : base(init: false, initOnSwitch: false)
   { }
}

public sealed partial class FunctionalAnalysisView : FunctionalAnalysisViewT
{
   /// <summary>
   /// Supplies the XAML-generated InitializeComponent as this control's InitComponents step.
   /// </summary>
   protected override void InitComponents() => this.InitializeComponent();
}
