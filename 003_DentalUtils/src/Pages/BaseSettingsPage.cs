/*
 * Abstract base for settings pages typed to SettingsViewModelBase.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages;

public abstract class BaseSettingsPage : TypedPage<SettingsViewModelBase>
{
    /// <summary>
    /// Every subclass gets both TypedPage constructor flags as false.
    /// </summary>
    protected BaseSettingsPage() : base(false, false)
    {
    }
}
