/*
 * Abstract page base bound to LocalCacheViewModel that has its base type construct a new view
 * model.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages;

public abstract class SettingsLocalCachePageT
: AsyncInitTypedPage<LocalCacheViewModel>
{
	protected override bool ConstructNewVM => true;
	protected SettingsLocalCachePageT() : base(false)
	{
	}
}
