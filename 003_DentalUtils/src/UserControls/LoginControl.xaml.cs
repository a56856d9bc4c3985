/*
 * Login user control that loads its XAML markup through the InitComponents override rather than
 * its constructor.
 */
namespace Dental.Utils.UserControls
{
    public sealed partial class LoginControl : LoginControlT
    {
        public LoginControl()
        {
        }

        protected override void InitComponents()
        {
            // Generated from the XAML partial class.
            InitializeComponent();
        }
    }
}
