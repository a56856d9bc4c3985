using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Dental.Utils;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.UserControls
{
    /// <summary>
    /// A control to select constraints
    /// </summary>
    public sealed partial class ConstraintsSelector : UserControl
    {
        #region UI_Properties
        /// <summary>
        /// The callback routes every change, including ones made by the binding or a style, back
        /// through the Constraints setter, so the Undefined filter applies to them too.
        /// </summary>
        public static readonly DependencyProperty ConstraintsProperty = DependencyProperty.Register(
            "Constraints", typeof(EConstraints), typeof(ConstraintsSelector),
            new PropertyMetadata(EConstraints.Undefined,
            new PropertyChangedCallback((o, args) =>
            {
                // The callback is static, so the sender may not be this control type.
                if (null == (o as ConstraintsSelector)) return;
                // The property already holds Undefined here, so the previous value is written back.
                (o as ConstraintsSelector).Constraints = (EConstraints)(args.NewValue) == EConstraints.Undefined
                    ? (EConstraints)(args.OldValue) : (EConstraints)(args.NewValue);
            })));

        /// <summary>
        /// Constraints selected
        /// </summary>
        public EConstraints Constraints
        {
            get => (EConstraints)GetValue(ConstraintsProperty);
            set
            {
                // Undefined is ignored, so the last real choice stays checked when a radio button
                // reports unchecked.
                if (value == EConstraints.Undefined) return;
                // Set is an extension method; it is assumed to store the value into the dependency
                // property.
                this.Set(ConstraintsProperty, value);
            }
        }
        #endregion UI_Properties
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstraintsSelector"/> class.
        /// </summary>
        public ConstraintsSelector()
        {
            InitializeComponent();
        }
    }
}
