/*
 * Puts the app into a static activation, in which one tool view model (the callee) is brought up
 * on behalf of another (the caller), and later hands control back. ActivateInstanceNoWait records
 * both under a lock and starts the activation in the background while a busy region is open.
 * LeaveInstanceAsync clears the activation flag, restores the main view model and reactivates the
 * caller. The calls must be paired, since leaving reads the caller stored by the earlier
 * activation.
 */
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

public static class AllViewModels
{
    /// <summary>
    /// True only while the app license's actual license equals ELicense.Demo.
    /// </summary>
    public static readonly Property<bool> IsDemoMode = new(
        AutoCompute.Get<bool, ELicense>(Resources.AppLicenseProperty.Value.ActualLicense, a => a == ELicense.Demo)
    );
    /// <summary>
    /// Guards _caller, _callee and _optionalActivation, which the activation and leave paths both
    /// write.
    /// </summary>
    private static readonly object         Lock = new();
    private static          ToolViewModelBase? _callee;
    private static          bool           _optionalActivation = false;
    private static          ToolViewModelBase? _caller;

    public static bool OptionalActivation => _optionalActivation;

    /// <summary>
    /// Takes ownership of the busy region r. The flag is raised before the main view model enters
    /// static activation and hides the wizard, and the callee steps are awaited strictly one after
    /// another.
    /// </summary>
    private static async Task ActivateInstanceCoreAsync(IRegion r)
    {
        lock (Lock)
        {
            _optionalActivation = true;
        }
        App.Current.MainViewModel.EnterStaticActivation();
        App.Current.MainViewModel.WizardVisible.Set(false, fromCode: false);
        try
        {
            _callee!.ResetToStandardView();
            await _callee.DoNotSavePersistentCoreObjectsAsync();
            await _callee.CodeInitializeAsync();
            await _callee.CodeOnVisibilityChangedAsync(true);
            await _callee.OnStaticActivationAsync();
        }
        finally
        {
            // The busy region is disposed once the activation steps have run or one of them has thrown.
            r.Dispose();
        }
    }

    public static void ActivateInstanceNoWait(ToolViewModelBase caller, ToolViewModelBase callee)
    {
        lock (Lock)
        {
            _caller = caller;
            _callee = callee;
        }
        // The region is created before the task starts, so the activation message is shown at once
        // while the method returns without waiting.
        AsyncTasks.FireAndForget(
            ActivateInstanceCoreAsync(new RegionByResource("Message_VMActivation"))
        );
    }

    public static async Task LeaveInstanceAsync()
    {
        using (new RegionByResource("Message_VMDeactivation"))
        {
            ToolViewModelBase caller;
            lock (Lock)
            {
                _optionalActivation = false;
                // The caller is copied under the lock, and the null-forgiving access assumes
                // ActivateInstanceNoWait ran first.
                caller       = _caller!;
            }
            App.Current.MainViewModel.LeaveStaticActivation();
            App.Current.MainViewModel.WizardVisible.Set(true, fromCode: false);
            await caller.UpdateSlotMatchesAsync(true, true);
            await caller.OnReactivationAsync();
        }
    }
}
