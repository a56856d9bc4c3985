/*
 * Exposes an EPivot dependency property on a XAML user control, so a pivot value can be bound and
 * read through the Pivot wrapper.
 */
using Dental.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Dental.VisLibPP.Application3D;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.UserControls
{
    public sealed partial class PivotSelector : UserControl
    {
        #region CLRWrapper

        public EPivot Pivot
        {
            get { return (EPivot)GetValue(PivotProperty); }
            set { 
                // A value of -1 is the registered default and stands for unset, so assigning it
                // leaves the stored pivot unchanged.
                if((int)value == -1) return;
                this.Set(PivotProperty, value);
            }
        }

        public static readonly DependencyProperty PivotProperty
            = DependencyProperty.Register
            (
                nameof(Pivot),
                typeof(EPivot),
                typeof(PivotSelector),
                new PropertyMetadata(unchecked((EPivot)(-1)),  (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                {
                    // The callback forwards each new value through the Pivot setter, which filters
                    // out the -1 default.
                    if ((null == (o as PivotSelector))) return;
                    ((PivotSelector)o).Pivot = (EPivot)args.NewValue;
                })
            );
        #endregion CLRWrapper
        #region Constructors

        public PivotSelector()
        {
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
