/*
 * Edits the base and teeth configuration for the upper and lower jaw as one panel, and keeps that
 * edit in step with the shared BalticCore state. Showing the panel (Focused turning true) enforces
 * the core's constraints, then copies the core's four configuration values into local UI
 * properties. Hiding it writes those values back and records a history entry if anything changed.
 * The Can/Cannot/Bad/Warning flags are computed from the local selections, core flags and the root
 * view model, so they update as the user picks options. While the panel is shown, the teeth are
 * not editable.
 */
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.Expands
{
    public class SolbenorSettingsExpand : SizeableVMBase, IExpandVM
    {
        /// <summary>
        /// Owning view model; it supplies the teeth model, the articulator expand, the warning
        /// flags and config history.
        /// </summary>
        public readonly TransformTeethViewModel Root;

        public ISyncPropertyByType<bool> Active => null;
        /// <summary>
        /// Setting this runs OnVisibilityChangedAsync with the new value, which is what loads and
        /// saves the configuration.
        /// </summary>
        public AsyncUIPropertyS<bool> Focused { get; }

        /// <summary>
        /// Local working copy of the upper teeth choice; it has no callback and is only pushed to
        /// the core on hide.
        /// </summary>
        public readonly UIPropertyS<ETeethConfiguration> UpperTeethConfiguration;
        public readonly UIPropertyS<EBaseConfiguration> UpperBaseConfiguration;
        /// <summary>
        /// Key derived from the selected base value, for example MilledLoad gives
        /// "Description_BaseConfiguration_MilledLoad".
        /// </summary>
        public readonly UIPropertyC<string> UpperBaseExplanationKey;
        /// <summary>
        /// Load bases are offered only when the core does not forbid them and no upper tooth is
        /// modified; for example, a maximum modified tooth of 2 disables this but not the
        /// configurable load.
        /// </summary>
        public readonly UIPropertyS<bool> CanSelectUpperLoad;
        public readonly UIPropertyS<bool> CanSelectUpperConfigurableLoad;
        public readonly UIPropertyS<bool> CanSelectUpperPremanufactured;
        public readonly UIPropertyS<bool> CannotSelectUpperPremanufactured;
        /// <summary>
        /// True when a load base is paired with milled or printed teeth.
        /// </summary>
        public readonly UIPropertyS<bool> BadUpperConfiguration;

        public readonly UIPropertyS<ETeethConfiguration> LowerTeethConfiguration;
        public readonly UIPropertyS<EBaseConfiguration> LowerBaseConfiguration;
        public readonly UIPropertyC<string> LowerBaseExplanationKey;
        public readonly UIPropertyS<bool> CanSelectLowerLoad;
        public readonly UIPropertyS<bool> CanSelectLowerConfigurableLoad;
        public readonly UIPropertyS<bool> CanSelectLowerPremanufactured;
        public readonly UIPropertyS<bool> CannotSelectLowerPremanufactured;
        public readonly UIPropertyS<bool> BadLowerConfiguration;
        public readonly UIPropertyS<bool> ShowUJ;
        public readonly UIPropertyS<bool> ShowLJ;
        public readonly UIPropertyS<bool> WarningUpperJawTeeth;
        public readonly UIPropertyS<bool> WarningLowerJawTeeth;
        public readonly UIPropertyS<bool> WarningUpperTeeth;
        public readonly UIPropertyS<bool> WarningLowerTeeth;
        public readonly UIPropertyS<bool> CanSelectUpperBridge;
        public readonly UIPropertyS<bool> CanSelectLowerBridge;


        public string ExpandType => "Expand_SolbenorSettingsExpand";
        public virtual string ExpandIcon => null;
        public EAppMode? License => null;

        /// <summary>
        /// All derived properties are built here in dependency order; each source property must
        /// exist before the auto-compute that reads it.
        /// </summary>
        public SolbenorSettingsExpand(TransformTeethViewModel root)
        {
            // The core singleton supplies the No*Load and CutCollisions* flags that the
            // availability properties below depend on.
            BalticCore d = BalticCore.Instance;
            Root = root;
            Focused = new AsyncUIPropertyS<bool>(UID("Focused"), new AsyncUIPropertyCA<bool>((enforce, self) => OnVisibilityChangedAsync(self.Value)));
            // Tracks the highest modified upper tooth number through the chain, falling back to 0
            // while Root.Teeth is null, so the load checks treat a missing model as unmodified.
            Property<int> количествоЗубов0 = new Property<int>(TypeSafeChain.Get(c => Root.Teeth.ChainValue(c)?.MaxNumberModifiedUpperTooth.ChainValue(c) ?? default));
            Property<int> количествоЗубов1 = new Property<int>(TypeSafeChain.Get(c => Root.Teeth.ChainValue(c)?.MaxNumberModifiedLowerTooth.ChainValue(c) ?? default));
            UpperTeethConfiguration = new UIPropertyS<ETeethConfiguration>(UID("UpperTeethConfiguration"), null);

            // Starts at NoSelection; the callback runs on user changes, not on the
            // callCallback:false loads done when the panel opens.
            UpperBaseConfiguration = new UIPropertyS<EBaseConfiguration>(UID("UpperBaseConfiguration"), new UIPropertyCA<EBaseConfiguration>(onUpperBaseConfigurationChanged, null, EBaseConfiguration.NoSelection));
            void onUpperBaseConfigurationChanged(bool x, bool code, UIPropertyBase<EBaseConfiguration> self)
            {
                // A load base only allows premanufactured teeth, so the teeth choice is forced to
                // PremanufacturedTeeth; its own callback is suppressed.
                if (self.ReadonlyValue == EBaseConfiguration.MilledLoad || self.ReadonlyValue == EBaseConfiguration.MilledConfigurableLoad)
                {
                    UpperTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth, enforce: true, callCallback: false, fromCode: false);
                }
            }
            UpperBaseExplanationKey = new UIPropertyC<string>(UID("UpperBaseExplanationKey"), UIAutoCompute.Get(UpperBaseConfiguration, bc => ("Description_BaseConfiguration_" + bc.ToString())), false);
            Translate(UpperBaseExplanationKey);

            CanSelectUpperLoad = new UIPropertyS<bool>(UID("CanSelectUpperLoad"), UIAutoCompute.Get(d.NoUpperLoad, количествоЗубов0, (a, b) => (!a && !(b > 0))));
            // The configurable load allows up to three modified teeth: a value of 3 keeps it
            // selectable, and 4 disables it.
            CanSelectUpperConfigurableLoad = new UIPropertyS<bool>(UID("CanSelectUpperConfigurableLoad"), UIAutoCompute.Get(d.NoUpperConfigurableLoad, количествоЗубов0, (a, b) => (!a && !(b > 3))));
            // A bridge is offered only on a generic milled or printed base.
            CanSelectUpperBridge = new UIPropertyS<bool>(UID("CanSelectUpperBridge"), UIAutoCompute.Get(UpperBaseConfiguration,a=>a==EBaseConfiguration.MilledGeneric || a == EBaseConfiguration.Printed));
            // Premanufactured teeth are offered when collision cutting is off or unset (null
            // counts as false) and the base is not a load type.
            CanSelectUpperPremanufactured = new UIPropertyS<bool>(UID("CanSelectUpperPremanufactured"), UIAutoCompute.Get(d.CutCollisionsFromUpper , UpperBaseConfiguration, (a, b) => (!a.GetValueOrDefault() && b != EBaseConfiguration.MilledLoad && b != EBaseConfiguration.MilledConfigurableLoad)));
            // Counterpart flag: collision cutting is on and the base is not a load type. With a
            // load base, both flags are false.
            CannotSelectUpperPremanufactured = new UIPropertyS<bool>(UID("CannotSelectUpperPremanufactured"), UIAutoCompute.Get(d.CutCollisionsFromUpper, UpperBaseConfiguration, (a, b) => (a.GetValueOrDefault()  && b != EBaseConfiguration.MilledLoad && b != EBaseConfiguration.MilledConfigurableLoad)));
            BadUpperConfiguration = new UIPropertyS<bool>(UID("BadUpperConfiguration"), UIAutoCompute.Get(UpperBaseConfiguration, UpperTeethConfiguration, d.CutCollisionsFromUpper, (a, b, c) => ((a == EBaseConfiguration.MilledLoad || a == EBaseConfiguration.MilledConfigurableLoad) && (b == ETeethConfiguration.Milled || b == ETeethConfiguration.Printed))));

            LowerTeethConfiguration = new UIPropertyS<ETeethConfiguration>(UID("LowerTeethConfiguration"), null);
            // Lower jaw mirrors the upper jaw: same callback, explanation key and availability
            // rules, fed by the lower core flags and the lower modified-tooth count.
            LowerBaseConfiguration = new UIPropertyS<EBaseConfiguration>(UID("LowerBaseConfiguration"), new UIPropertyCA<EBaseConfiguration>(onLowerBaseConfigurationChanged, null, EBaseConfiguration.NoSelection));
            void onLowerBaseConfigurationChanged(bool x, bool code, UIPropertyBase<EBaseConfiguration> self)
            {
                if (self.ReadonlyValue == EBaseConfiguration.MilledLoad || self.ReadonlyValue == EBaseConfiguration.MilledConfigurableLoad)
                {
                    LowerTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth, enforce: true, callCallback: false, fromCode: false);
                }
            }
            LowerBaseExplanationKey = new UIPropertyC<string>(UID("LowerBaseExplanationKey"), UIAutoCompute.Get(LowerBaseConfiguration, bc => ("Description_BaseConfiguration_" + bc.ToString())), false);
            Translate(LowerBaseExplanationKey);

            CanSelectLowerLoad = new UIPropertyS<bool>(UID("CanSelectLowerLoad"), UIAutoCompute.Get(d.NoLowerLoad, количествоЗубов1, (a, b) => (!a && !(b > 0))));
            CanSelectLowerConfigurableLoad = new UIPropertyS<bool>(UID("CanSelectLowerConfigurableLoad"), UIAutoCompute.Get(d.NoLowerConfigurableLoad, количествоЗубов1, (a, b) => (!a && !(b > 3))));
            CanSelectLowerBridge = new UIPropertyS<bool>(UID("CanSelectLowerBridge"), UIAutoCompute.Get(LowerBaseConfiguration, a => a == EBaseConfiguration.MilledGeneric || a == EBaseConfiguration.Printed));
            CanSelectLowerPremanufactured = new UIPropertyS<bool>(UID("CanSelectLowerPremanufactured"), UIAutoCompute.Get(d.CutCollisionsFromLower, LowerBaseConfiguration, (a, b) => (!a.GetValueOrDefault() && b != EBaseConfiguration.MilledLoad && b != EBaseConfiguration.MilledConfigurableLoad)));
            CannotSelectLowerPremanufactured = new UIPropertyS<bool>(UID("CannotSelectLowerPremanufactured"), UIAutoCompute.Get(d.CutCollisionsFromLower, LowerBaseConfiguration, (a, b) => (a.GetValueOrDefault() && b != EBaseConfiguration.MilledLoad && b != EBaseConfiguration.MilledConfigurableLoad)));
            BadLowerConfiguration = new UIPropertyS<bool>(UID("BadLowerConfiguration"), UIAutoCompute.Get(LowerBaseConfiguration, LowerTeethConfiguration, d.CutCollisionsFromLower, (a, b, c) => ((a == EBaseConfiguration.MilledLoad || a == EBaseConfiguration.MilledConfigurableLoad) && (b == ETeethConfiguration.Milled || b == ETeethConfiguration.Printed))));

            // The jaw sections are shown only when the matching antagonist condition is false.
            ShowUJ = new UIPropertyS<bool>(UID("ShowUJ"), UIAutoCompute.Get(DataManager.Instance.GetConditionalProperty("antagonistupperjaw"), a => !a));
            ShowLJ = new UIPropertyS<bool>(UID("ShowLJ"), UIAutoCompute.Get(DataManager.Instance.GetConditionalProperty("antagonistlowerjaw"), a => !a));
            // Plain mirrors of the root's warning flags, so the panel can bind to them directly.
            WarningUpperJawTeeth = new UIPropertyS<bool>(UID("WarningUpperJawTeeth"), UIAutoCompute.Get(root.WarningUpperJawTeeth));
            WarningLowerJawTeeth = new UIPropertyS<bool>(UID("WarningLowerJawTeeth"), UIAutoCompute.Get(root.WarningLowerJawTeeth));
            WarningUpperTeeth = new UIPropertyS<bool>(UID("WarningUpperTeeth"), UIAutoCompute.Get(root.WarningUpperTeeth));
            WarningLowerTeeth = new UIPropertyS<bool>(UID("WarningLowerTeeth"), UIAutoCompute.Get(root.WarningLowerTeeth));
        }

        /// <summary>
        /// Panel open and close sync between this panel's local selections and the core.
        /// </summary>
        async Task OnVisibilityChangedAsync(bool show)
        {
            // Captured before any await, so the Editable update at the end targets the same teeth
            // instance.
            VisLib.Renderer.Teeth teeth = Root.Teeth.Value;
            BalticCore core = BalticCore.Instance;
            if (show)
            {
                // Constraints are enforced before copying, so the panel opens with values the core
                // already accepts.
                core.EnsureBaseConfigConstrains(Root?.Teeth.Value);
                core.EnsureTeethConfigConstraints(Root?.ArticulatorExpand);
                // Loaded with callCallback:false so that a stored load base does not re-trigger
                // the premanufactured-teeth override.
                UpperTeethConfiguration.Set(core.UpperTeethConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                UpperBaseConfiguration.Set(core.UpperBaseConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                LowerTeethConfiguration.Set(core.LowerTeethConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                LowerBaseConfiguration.Set(core.LowerBaseConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
            }
            else 
            {
                // Uses |= rather than ||, so all four Set calls run even after one has already
                // reported a change.
                bool changed = false;
                changed |= core.UpperTeethConfiguration.Set(UpperTeethConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                changed |= core.UpperBaseConfiguration.Set(UpperBaseConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                changed |= core.LowerTeethConfiguration.Set(LowerTeethConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                changed |= core.LowerBaseConfiguration.Set(LowerBaseConfiguration.Value, enforce: true, callCallback: false, fromCode: false);
                // A history entry is added only if the core actually changed, so closing without
                // edits leaves history unchanged.
                if (changed) await Root.AddConfigHistoryAsync();
            }
            // Teeth editing is switched off while the panel is visible and back on when it hides;
            // this is skipped if no teeth model exists.
            if (teeth != null) await teeth.Editable.SetAsync(!show, enforce: true, callCallback: false, fromCode: false);
        }

        #region IExpand
        /// <summary>
        /// The interface lifecycle hooks are no-ops; all loading and saving goes through Focused.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;
        public Task OnHidingAsync() => Task.CompletedTask;
        public Task OnShowingAsync() => Task.CompletedTask;
        public Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;
        public void CollectOptionalParameters(Dictionary<string, object> parameters) { }
        /// <summary>
        /// Executing always reports success, since there is nothing to apply beyond what the hide
        /// path already writes.
        /// </summary>
        public Task<bool> ExecuteAsync() => Task.FromResult(true);
        public Task UndoExecuteAsync() => Task.CompletedTask;
        public void SaveSettings() { }
        public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;
        #endregion
    }
}
