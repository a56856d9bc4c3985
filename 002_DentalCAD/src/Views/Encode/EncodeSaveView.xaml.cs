/*
 * Partial view class that routes its InitComponents override to the XAML-generated
 * InitializeComponent.
 */
#pragma warning disable CS1591
#pragma warning disable CS1998
#pragma warning disable CS0162

namespace Dental.CAD.Views.Encode
{
    public sealed partial class EncodeSaveView : EncodeSaveViewT
    {
        /// <summary>
        /// Loads the markup from the paired XAML file.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();

    }
}
