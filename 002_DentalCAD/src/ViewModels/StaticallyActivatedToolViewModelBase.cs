/*
 * A base for tool view models that are activated through a static entry point and carry typed
 * activation data. ActivateInstanceAsync chooses a caller, stores it under Lock and refuses nested
 * activations. The core step gives the data to the instance of the requested type and toggles that
 * tool on. Under the lock it then sets StaticActivation and adds license validation from the
 * caller's app mode. Finally it enters static activation on the main view model and runs the
 * instance's hook. ActivationData is cleared again when static activation is left.
 */
using System;
using System.Threading.Tasks;

using Dental.CAD.Manager;
using Dental.Utils.Core;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

public abstract class StaticallyActivatedToolViewModelBase<TActivation> : ToolViewModelBase where TActivation : struct
{
    protected TActivation? ActivationData = null;

    public override bool UsesExtendedOptionalActivation() => true;
    
    /// <summary>
    /// A public flag that is used to synchronize operations during the static activation.
    /// </summary>
    public static bool IsStaticallyActivating { get; private set; } = false;
    
    /// <summary>
    /// The data is assigned before the toggle so the tool already has it while being toggled. The
    /// nesting check is repeated under the lock because the lock was released between the caller
    /// check and this awaited toggle.
    /// </summary>
    private static async Task ActivateInstanceCoreAsync<T>(TActivation activationData, IRegion r) where T: StaticallyActivatedToolViewModelBase<TActivation>
    {
        try
        {
            IsStaticallyActivating = true;
           
            var t = GetInstanceOfType<T>();
            t.ActivationData = activationData;
            
            t.InStaticInvocation = true;
            await App.Current.MainViewModel.ToggleOptionalToolAsync(t);
            t.InStaticInvocation = false;

            lock (Lock)
            {
                if (StaticActivation)
                    throw new MethodAccessException("Static Activation cannot be nested. Please, reconsider the app logic.");

                StaticActivation = true;
                t.AddLicenseValidation(Caller?.AffineAppMode ?? EAppMode.NULL);
            }
            
            App.Current.MainViewModel.EnterStaticActivation();
            
            await t.OnStaticActivationAsync();
        }
        finally
        {
            // Runs on success and on the nesting exception alike, so the busy region is always
            // disposed and the flag is cleared.
            r.Dispose();
            IsStaticallyActivating = false;
        }
    }

    public static Task ActivateInstanceAsync<T>(ToolViewModelBase? caller, TActivation activationData) where T: StaticallyActivatedToolViewModelBase<TActivation>
    {
        var defCaller = StepSequence.Instance.CurrentStep.MainVM; 
        // Example: an optional caller, or no caller at all, is replaced by the current step's main
        // view model.
        caller = caller ?? defCaller;
        if (caller is not null && caller.IsOptional)
            caller = defCaller;
        
        lock (Lock)
        {
            if (StaticActivation)
                return Task.FromException(new MethodAccessException("Static Activation cannot be nested. Please, reconsider the app logic."));

            Caller = caller;
        }

        // The region is created here and owned by the core method, which disposes it in its
        // finally block.
        return ActivateInstanceCoreAsync<T>(activationData, new RegionByResource("Message_VMActivation"));
    }

    protected override void OnLeavingStaticActivation()
    {
        // The activation data is cleared before the base handling runs.
        ActivationData = null;
        base.OnLeavingStaticActivation();
    }
    
    protected StaticallyActivatedToolViewModelBase(CtorArgs args) : base(args)
    {
    }
}
