/*
 * Abstract page base typed to FeedbackViewModel; it overrides ConstructNewVM to return true and
 * passes two false flags to TypedPage's constructor.
 */
using Microsoft.UI.Xaml.Media;
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages;

public abstract class SettingsFeedbackPageT : TypedPage<FeedbackViewModel>
{
    protected override bool ConstructNewVM => true;

    protected SettingsFeedbackPageT() : base(false, false)
    {

    }
}
