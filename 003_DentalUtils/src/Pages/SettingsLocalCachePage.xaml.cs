namespace Dental.Utils.Pages
{
    public sealed partial class SettingsLocalCachePage : SettingsLocalCachePageT
    {
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
