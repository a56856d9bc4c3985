/*
 * Concrete XAML-backed subclass of HistoryWidgetT whose only added behaviour is loading its
 * markup.
 */
namespace Dental.CAD.UserControls
{
    /// <summary>
    /// HistoryWidget.
    /// </summary>
    public sealed partial class HistoryWidget : HistoryWidgetT
    {
        public HistoryWidget()
        {
        }

        /// <summary>
        /// Override hook that runs the XAML-generated InitializeComponent for this control.
        /// </summary>
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
