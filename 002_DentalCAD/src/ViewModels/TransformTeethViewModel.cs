/*
 * Runs the step in which prosthetic teeth are placed and moved against both jaws in the 3D view.
 * The constructor builds reactive properties from the base class's Teeth chain, the BalticCore jaw
 * configurations and the DataManager antagonist conditions. These properties drive the collision
 * warnings, the load button brushes and tooltips, and jaw visibility. On show, OnVisibilityChanged
 * fills in unset configurations from material data, loads the teethmaster and milling blanks,
 * builds an EditableTeethmaster with colliders, and hooks the manipulation callback. Manipulated
 * teeth collect in a set that CallbackAsync turns into history items. SwitchFAAsync restyles the
 * teeth whenever an articulator expand gains or loses focus, while ValidateAsync and
 * ExecuteCoreAsync gate and finish the step.
 */
using System.Numerics;
using Dental.CAD.History;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.Expands;
using Dental.CAD.ViewModels.LibEd;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLib;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using static Dental.Utils.BusyMessage;

#pragma warning disable CS1998

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// In this class the base class's input slots are read as follows: slot 0 is the lower gum, 1
    /// the upper gum, 2 the lower dent and 3 the upper dent. These are the local names given in
    /// SwitchFAAsync and match how OnVisibilityChanged pairs them as patches.
    /// </summary>
    public class TransformTeethViewModel : ToothToolViewModelBase
    {

        /// <summary>
        /// Created in the constructor before BadUpperConfiguration and BadLowerConfiguration,
        /// because both of those are computed from this expand's own flags.
        /// </summary>
        public readonly SolbenorSettingsExpand SolbenorSettingsExpand;

        /// <summary>
        /// Tooth renderers moved since the last history item. A HashSet names a tooth once even if
        /// ManipulatedTooth fires for it repeatedly during one drag. It is cleared by CallbackAsync
        /// and on every visibility change.
        /// </summary>
        private readonly HashSet<EditableMeshRenderer> _editedTeeth = new();

        /// <summary>
        /// Set on show from Teeth.HasMoveableTeeth. When true, the teethmaster and its jaws are
        /// hidden and the teeth get forced symmetry and external history handling.
        /// </summary>
        private bool _hasMoveableTeeth = false;

        /// <summary>
        /// Rebuilt on each show from the upper teethmaster's library folder, and disposed and
        /// nulled on each visibility change outside a state-less core restore. The Opacity setter
        /// dereferences it.
        /// </summary>
        private EditableTeethmaster? _teethmaster = null;
        /// <summary>
        /// Combined renderers for all lower and upper teeth. They exist only while SwitchFAAsync
        /// sees an articulator expand focused, and are swapped out with Interlocked.Exchange before
        /// disposal.
        /// </summary>
        private RendererBase? _lowerTeeth = null;
        private RendererBase? _upperTeeth = null;

        /// <summary>
        /// Results of Tools.GetTeethmasterAsync. They are used to load milling blanks, to pick the
        /// cover mesh offset in ExecuteCoreAsync, and (upper only) as the library source for the
        /// EditableTeethmaster.
        /// </summary>
        private Teethmaster? _upper;
        private Teethmaster? _lower;

        /// <summary>
        /// Key under which CollectOptionalParameters stores Symmetry and RestoreToolStateAsync
        /// reads it back, so both sides must keep using this constant.
        /// </summary>
        public const string TagSymmetry = "symmetry";

        /// <summary>
        /// Kept in step with D3DMain.HideArrows by the two-way setter made in the constructor.
        /// </summary>
        public readonly UIPropertyS<bool> HideArrows;
        /// <summary>
        /// Reads and writes Teeth.Symmetry. It reads true while no Teeth object exists.
        /// </summary>
        public readonly AsyncUIPropertyS<bool> Symmetry;

        /// <summary>
        /// Each load key holds the name of a brush resource, either ActiveTag or InactiveTag, for
        /// the upper load buttons.
        /// </summary>
        public readonly UIPropertyC<string> UpperLoadKey;
        public readonly UIPropertyC<string> UpperConfigurableLoadKey;

        /// <summary>
        /// Lower-jaw counterparts of the upper load keys, computed the same way from lowerLoadKey
        /// and the lower NoLoad flags.
        /// </summary>
        public readonly UIPropertyC<string> LowerLoadKey;
        public readonly UIPropertyC<string> LowerConfigurableLoadKey;

        /// <summary>
        /// Brush resource names assigned in the constructor. The load key properties return one of
        /// them depending on whether a load option is blocked.
        /// </summary>
        public readonly string ActiveTag;

        public readonly string InactiveTag;

        /// <summary>
        /// Tooltips explaining why a load option is blocked. They are null when the option is
        /// available.
        /// </summary>
        public readonly UIPropertyC<string> TooltipUpperConfigurableLoad;
        public readonly UIPropertyC<string> TooltipUpperLoad;

        public readonly UIPropertyC<string> TooltipLowerConfigurableLoad;
        public readonly UIPropertyC<string> TooltipLowerLoad;

        /// <summary>
        /// Mirrors the solbenor expand's bad-configuration flags. Together they feed the condition
        /// that blocks the step in AutoSave mode.
        /// </summary>
        public readonly UIPropertyS<bool> BadUpperConfiguration;
        public readonly UIPropertyS<bool> BadLowerConfiguration;

        /// <summary>
        /// Setting it refreshes the teethmaster teeth set style, and its initial value is 1.
        /// GetStyle copies the value into the styles of the two tool objects.
        /// </summary>
        public readonly AsyncUIPropertyS<float> Opacity;
        /// <summary>
        /// True unless DataManager marks that jaw as an antagonist. Most warnings and the collider
        /// setup depend on these two flags.
        /// </summary>
        public readonly UIPropertyS<bool> ShowUpperJaw;
        public readonly UIPropertyS<bool> ShowLowerJaw;

        public readonly UIPropertyS<bool> IsTeethmasterAsymmetric;

        /// <summary>
        /// Collision warnings that ValidateAsync turns into confirmation dialogs. Each is false
        /// whenever no Teeth object exists.
        /// </summary>
        public readonly UIPropertyS<bool> WarningUpperJawTeeth;
        public readonly UIPropertyS<bool> WarningLowerJawTeeth;
        public readonly UIPropertyS<bool> WarningUpperTeeth;
        public readonly UIPropertyS<bool> WarningLowerTeeth;
        public readonly UIPropertyS<bool> WarningUpperTeethLowerJaw;
        public readonly UIPropertyS<bool> WarningLowerTeethUpperJaw;

        /// <summary>
        /// True while a non-antagonist jaw still has a default or Undefined base configuration; see
        /// the constructor for the exact expression.
        /// </summary>
        public readonly UIPropertyS<bool> NeverVisitedFlowConfig;

        public readonly ArticulatorExpand ArticulatorExpand;
        public readonly ArticulatorSettingsExpand ArticulatorSettingsExpand;

        /// <summary>
        /// Delegates to the main constructor with the default arguments.
        /// </summary>
        public TransformTeethViewModel() : this(CtorArgs.Default) { }

        public TransformTeethViewModel(CtorArgs args) : base(args)
        {
            // The singleton is captured by the chain lambdas below, so every computed property
            // follows the live upper and lower configurations.
            Dental.CAD.Logic.Baltic.BalticCore core = Dental.CAD.Logic.Baltic.BalticCore.Instance;

            this.HideArrows = new UIPropertyS<bool>(this.UID(nameof(HideArrows)));

            // Links D3DMain.HideArrows and this view model's HideArrows in both directions, so a
            // change on either side reaches the other.
            PropertyTwoWaySetter<bool> twoWaySetter = new PropertyTwoWaySetter<bool>(App.Current.D3DMain.HideArrows, HideArrows);

            // Defaulting to true with no Teeth means the symmetry toggle shows as on before any
            // teeth are loaded.
            this.Symmetry = new AsyncUIPropertyS<bool>(this.UID(nameof(Symmetry)), AsyncUITwoWayTypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return true;

                return teeth.Symmetry.ChainValue(c);
            }));

            // False when the upper teeth are Milled or Printed, when the upper base is MilledLoad,
            // or when the upper jaw is hidden as an antagonist; otherwise it follows
            // HasCollidingUpperJawTeeth. Example: teeth PremanufacturedTeeth, base Printed, jaw
            // shown and a collision present gives true.
            this.WarningUpperJawTeeth = new UIPropertyS<bool>(this.UID(nameof(WarningUpperJawTeeth)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.UpperTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                Dental.CAD.Logic.Baltic.EBaseConfiguration baseConfig = core.UpperBaseConfiguration.ChainValue(c);
                if (baseConfig == Dental.CAD.Logic.Baltic.EBaseConfiguration.MilledLoad) return false;

                if (!this.ShowUpperJaw.ChainValue(c)) return false;

                return teeth.HasCollidingUpperJawTeeth.ChainValue(c);
            }));

            // Lower-jaw mirror of WarningUpperJawTeeth, using the lower configurations,
            // ShowLowerJaw and HasCollidingLowerJawTeeth.
            this.WarningLowerJawTeeth = new UIPropertyS<bool>(this.UID(nameof(WarningLowerJawTeeth)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.LowerTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                Dental.CAD.Logic.Baltic.EBaseConfiguration baseConfig = core.LowerBaseConfiguration.ChainValue(c);
                if (baseConfig == Dental.CAD.Logic.Baltic.EBaseConfiguration.MilledLoad) return false;

                if (!this.ShowLowerJaw.ChainValue(c)) return false;

                return teeth.HasCollidingLowerJawTeeth.ChainValue(c);
            }));

            // Same as WarningUpperJawTeeth except that the base configuration is not checked, so a
            // MilledLoad base can still raise this warning.
            this.WarningUpperTeeth = new UIPropertyS<bool>(this.UID(nameof(WarningUpperTeeth)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.UpperTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                if (!this.ShowUpperJaw.ChainValue(c)) return false;

                return teeth.HasCollidingUpperTeeth.ChainValue(c);
            }));

            // Lower-jaw mirror of WarningUpperTeeth; it has no base configuration check either.
            this.WarningLowerTeeth = new UIPropertyS<bool>(this.UID(nameof(WarningLowerTeeth)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.LowerTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                if (!this.ShowLowerJaw.ChainValue(c)) return false;

                return teeth.HasCollidingLowerTeeth.ChainValue(c);
            }));

            // Besides Milled or Printed teeth, this also excludes both MilledLoad and
            // MilledConfigurableLoad bases. It is the only pair of warnings that ignores the
            // configurable load case.
            this.WarningUpperTeethLowerJaw = new UIPropertyS<bool>(this.UID(nameof(WarningUpperTeethLowerJaw)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.UpperTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                Dental.CAD.Logic.Baltic.EBaseConfiguration baseConfig = core.UpperBaseConfiguration.ChainValue(c);
                if (baseConfig == Dental.CAD.Logic.Baltic.EBaseConfiguration.MilledLoad || baseConfig == EBaseConfiguration.MilledConfigurableLoad) return false;

                if (!this.ShowUpperJaw.ChainValue(c)) return false;

                return teeth.HasCollidingUpperTeethLowerJaw.ChainValue(c);
            }));

            // Lower-jaw mirror of WarningUpperTeethLowerJaw, with the same two excluded base
            // configurations.
            this.WarningLowerTeethUpperJaw = new UIPropertyS<bool>(this.UID(nameof(WarningLowerTeethUpperJaw)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                Dental.CAD.Logic.Baltic.ETeethConfiguration teethConfig = core.LowerTeethConfiguration.ChainValue(c);
                if (teethConfig == ETeethConfiguration.Milled || teethConfig == ETeethConfiguration.Printed) return false;

                Dental.CAD.Logic.Baltic.EBaseConfiguration baseConfig = core.LowerBaseConfiguration.ChainValue(c);
                if (baseConfig == Dental.CAD.Logic.Baltic.EBaseConfiguration.MilledLoad || baseConfig == EBaseConfiguration.MilledConfigurableLoad) return false;

                if (!this.ShowLowerJaw.ChainValue(c)) return false;

                return teeth.HasCollidingLowerTeethUpperJaw.ChainValue(c);
            }));

            SolbenorSettingsExpand = new SolbenorSettingsExpand(this);

            // SwitchFAAsync is the focus callback, so focusing or leaving this expand restyles the
            // teeth. Its desired opacity is 1, while ArticulatorExpand's is 0.
            this.ArticulatorSettingsExpand = new ArticulatorSettingsExpand(this, this.SwitchFAAsync)
            {
                ExtKeepWorld = true,
                ExtMovingObject = eDentalObject.Null,
                ExtFixedObject = eDentalObject.Null,
                ExtComputeCollisions = true,
                ExternalVisibilityHandling = true,
            };
            this.ArticulatorSettingsExpand.DesiredOpacity.Set(1f);
            this.ArticulatorSettingsExpand.VisibleDesiredOpacity.Set(1f);

            // Expands are added in the order articulator settings, articulator, solbenor settings,
            // and the visible list is filled in the same order.
            Expands.Add(ArticulatorSettingsExpand);
            VisibleExpands.UIAdd(ArticulatorSettingsExpand);

            // Configured exactly like the settings expand apart from its desired opacity of 0.
            // SwitchFAAsync treats the two expands differently when setting opacity.
            this.ArticulatorExpand = new ArticulatorExpand(this, this.SwitchFAAsync)
            {
                ExtKeepWorld = true,
                ExtMovingObject = eDentalObject.Null,
                ExtFixedObject = eDentalObject.Null,
                ExtComputeCollisions = true,
                ExternalVisibilityHandling = true,
            };
            this.ArticulatorExpand.DesiredOpacity.Set(0f);
            this.ArticulatorExpand.VisibleDesiredOpacity.Set(1f);

            Expands.Add(ArticulatorExpand);
            VisibleExpands.UIAdd(ArticulatorExpand);

            Expands.Add(this.SolbenorSettingsExpand);

            VisibleExpands.UIAdd(this.SolbenorSettingsExpand);

            // Highest number among modified upper teeth, or 0 without Teeth. The load keys compare
            // this value against 0 and 3.
            Property<int> upperLoadKey = new Property<int>(TypeSafeChain.Get<int>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return 0;

                return teeth.MaxNumberModifiedUpperTooth.ChainValue(c);
            }));
            // Lower-jaw version of upperLoadKey, read from MaxNumberModifiedLowerTooth.
            Property<int> lowerLoadKey = new Property<int>(TypeSafeChain.Get<int>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return 0;

                return teeth.MaxNumberModifiedLowerTooth.ChainValue(c);
            }));

            this.ActiveTag = "SystemControlForegroundBaseHighBrush";
            this.InactiveTag = "SystemControlBackgroundBaseLowBrush";

            // Inactive when any upper tooth number is above 0 or the core's NoUpperLoad is set. In
            // the tooltip, the NoLoad text takes precedence over the MilledLoad text. Example: n =
            // 2, c = false gives InactiveTag and the MilledLoad message. Note that `|` is the
            // non-short-circuit OR, so both operands are evaluated.
            this.UpperLoadKey = new UIPropertyC<string>(this.UID(nameof(UpperLoadKey)), UIAutoCompute.Get(upperLoadKey, core.NoUpperLoad, (n, c) => n > 0 | c ? this.InactiveTag : this.ActiveTag));
            this.TooltipUpperLoad = new UIPropertyC<string>(this.UID(nameof(TooltipUpperLoad)), UIAutoCompute.Get(upperLoadKey, core.NoUpperLoad, (n, c) => c ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_NoLoad") : n > 0 ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_MilledLoad") : null));

            // Uses 3 as the limit instead of 0. Example: n = 3 stays active with no tooltip, while
            // n = 4 gives InactiveTag and the MilledConfigurableLoad message, unless
            // NoUpperConfigurableLoad is set, in which case the NoLoad text is shown.
            this.UpperConfigurableLoadKey = new UIPropertyC<string>(this.UID(nameof(UpperConfigurableLoadKey)), UIAutoCompute.Get(upperLoadKey, core.NoUpperConfigurableLoad, (n, c) => n > 3 | c ? this.InactiveTag : this.ActiveTag));
            this.TooltipUpperConfigurableLoad = new UIPropertyC<string>(this.UID(nameof(TooltipUpperConfigurableLoad)), UIAutoCompute.Get(upperLoadKey, core.NoUpperConfigurableLoad, (n, c) => c ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_NoLoad") : n > 3 ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_MilledConfigurableLoad") : null));

            this.BadUpperConfiguration = new UIPropertyS<bool>(this.UID(nameof(BadUpperConfiguration)), UIAutoCompute.Get(SolbenorSettingsExpand.BadUpperConfiguration));

            // Lower load keys and tooltips follow the same thresholds, 0 for load and 3 for
            // configurable load, using lowerLoadKey.
            this.LowerLoadKey = new UIPropertyC<string>(this.UID(nameof(LowerLoadKey)), UIAutoCompute.Get(lowerLoadKey, core.NoLowerLoad, (n, c) => n > 0 | c ? this.InactiveTag : this.ActiveTag));
            this.TooltipLowerLoad = new UIPropertyC<string>(this.UID(nameof(TooltipLowerLoad)), UIAutoCompute.Get(lowerLoadKey, core.NoLowerLoad, (n, c) => c ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_NoLoad") : n > 0 ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_MilledLoad") : null));

            this.LowerConfigurableLoadKey = new UIPropertyC<string>(this.UID(nameof(LowerConfigurableLoadKey)), UIAutoCompute.Get(lowerLoadKey, core.NoLowerConfigurableLoad, (n, c) => n > 3 | c ? this.InactiveTag : this.ActiveTag));
            this.TooltipLowerConfigurableLoad = new UIPropertyC<string>(this.UID(nameof(TooltipLowerConfigurableLoad)), UIAutoCompute.Get(lowerLoadKey, core.NoLowerConfigurableLoad, (n, c) => c ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_NoLoad") : n > 3 ? Dental.Utils.Resources.GetString("Blocked_BaseConfiguration_MilledConfigurableLoad") : null));

            this.BadLowerConfiguration = new UIPropertyS<bool>(this.UID(nameof(BadLowerConfiguration)), UIAutoCompute.Get(SolbenorSettingsExpand.BadLowerConfiguration));

            // True unless the app mode is AutoSave and either jaw configuration is bad. Example:
            // AutoSave with BadUpperConfiguration true gives false. In any other mode the result
            // is true whatever the flags are.
            Property<bool> auto = new Property<bool>(AutoCompute.Get(Dental.Utils.Resources.AppModeProperty, BadUpperConfiguration, BadLowerConfiguration, (a, b, c) => a != EAppMode.AutoSave || (!b && !c)));

            this.AddCondition(auto);

            // The setter ignores its arguments and only asks the existing teethmaster's TeethSet
            // to refresh its style. Styles then pick up the new value through GetStyle.
            this.Opacity = new AsyncUIPropertyS<float>(this.UID(nameof(Opacity)),
                new AsyncUIPropertyCA<float>((enforce, code, self) => this._teethmaster!.TeethSet.RefreshStyleAsync(),
                null, 1f));

            // Conditional properties keyed by name in DataManager. SwitchFAAsync reads the same
            // keys through GetConditionValue.
            Property<bool> hasAntagonistUpperJaw = DataManager.Instance.GetConditionalProperty("antagonistupperjaw");
            Property<bool> hasAntagonistLowerJaw = DataManager.Instance.GetConditionalProperty("antagonistlowerjaw");

            this.ShowUpperJaw = new UIPropertyS<bool>(this.UID(nameof(ShowUpperJaw)), UIAutoCompute.Get(hasAntagonistUpperJaw, a => !a));
            this.ShowLowerJaw = new UIPropertyS<bool>(this.UID(nameof(ShowLowerJaw)), UIAutoCompute.Get(hasAntagonistLowerJaw, a => !a));

            // False without Teeth; otherwise it forwards Teeth.IsTeethmasterAsymmetric.
            this.IsTeethmasterAsymmetric = new UIPropertyS<bool>(this.UID(nameof(IsTeethmasterAsymmetric)), UITypeSafeChain.Get<bool>(c =>
            {
                Teeth? teeth = this.Teeth.ChainValue(c);
                if (teeth == null) return false;

                return teeth.IsTeethmasterAsymmetric.ChainValue(c);
            }));

            // With a and b as the antagonist flags and c and d as the base configurations, the
            // first term reduces to !a and (c is default or Undefined), and the second to !b and
            // (d is default or Undefined). Example: no antagonists, upper base MilledLoad and
            // lower Undefined give false or true, which is true.
            NeverVisitedFlowConfig = new UIPropertyS<bool>(this.UID(nameof(NeverVisitedFlowConfig)), UIAutoCompute.Get(hasAntagonistUpperJaw, hasAntagonistLowerJaw, core.UpperBaseConfiguration, core.LowerBaseConfiguration,
                (a, b, c, d) => !(a || (c != default(EBaseConfiguration) && c != EBaseConfiguration.Undefined)) || (!b && (d == default(EBaseConfiguration) || d == EBaseConfiguration.Undefined))));
        }

        /// <summary>
        /// Applies the base reset first, then sets the front view as the preferred projection for
        /// this step.
        /// </summary>
        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            this.PreferredView = Dental.VisLibPP.Application3D.D3DApp.EViewProjection.FrontView;
        }

        /// <summary>
        /// Runs on both show and hide. Configuration defaults, asset loading and teethmaster
        /// rebuilding happen only on show and only outside a state-less core restore. Event hooks,
        /// undo tracking and the arrow state are toggled in both directions.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            D3DApp target = App.Current.D3DMain;
            // Cleared on every call and set again only when a teethmaster turns out to be missing.
            NavigateBackToHistory = null;

            if (show)
            {
                Dental.CAD.Logic.Baltic.BalticCore core = Dental.CAD.Logic.Baltic.BalticCore.Instance;

                // Fills only a NoSelection configuration. Matches are checked in sequence, so a
                // later one overwrites an earlier one: a material string containing both "Mill"
                // and "3DPrint" ends up as Printed. The comparison ignores case.
                if (core.UpperBaseConfiguration.Value == Dental.CAD.Logic.Baltic.EBaseConfiguration.NoSelection)
                {
                    string? gingiva = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticGingiva_UpperJaw);
                    if (!string.IsNullOrEmpty(gingiva))
                    {
                        if (gingiva.Contains("Mill", StringComparison.OrdinalIgnoreCase)) core.UpperBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);
                        if (gingiva.Contains("3DPrint", StringComparison.OrdinalIgnoreCase)) core.UpperBaseConfiguration.Set(EBaseConfiguration.Printed);
                    }
                }

                // Runs only if the gingiva material did not already set the base. A non-empty
                // upper color with NoUpperLoad off selects MilledLoad.
                if (core.UpperBaseConfiguration.Value == Dental.CAD.Logic.Baltic.EBaseConfiguration.NoSelection)
                {
                    string? load = DataManager.Instance.GetData(EDataManagerDataType.Color_UpperJaw);
                    if (!string.IsNullOrEmpty(load) && !core.NoUpperLoad.Value) core.UpperBaseConfiguration.Set(EBaseConfiguration.MilledLoad);
                }

                // For teeth, "Pref" is checked last, so it wins over "Mill" and "3DPrint" when a
                // string contains several of them.
                if (core.UpperTeethConfiguration.Value == Dental.CAD.Logic.Baltic.ETeethConfiguration.NoSelection)
                {
                    string? teeth = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticTooth_UpperJaw);
                    if (!string.IsNullOrEmpty(teeth))
                    {
                        if (teeth.Contains("Mill", StringComparison.OrdinalIgnoreCase)) core.UpperTeethConfiguration.Set(ETeethConfiguration.Milled);
                        if (teeth.Contains("3DPrint", StringComparison.OrdinalIgnoreCase)) core.UpperTeethConfiguration.Set(ETeethConfiguration.Printed);
                        if (teeth.Contains("Pref", StringComparison.OrdinalIgnoreCase)) core.UpperTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth);
                    }
                }

                // Lower-jaw configurations are derived with the same rules and order as the upper
                // ones.
                if (core.LowerBaseConfiguration.Value == Dental.CAD.Logic.Baltic.EBaseConfiguration.NoSelection)
                {
                    string? gingiva = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticGingiva_LowerJaw);
                    if (!string.IsNullOrEmpty(gingiva))
                    {
                        if (gingiva.Contains("Mill", StringComparison.OrdinalIgnoreCase)) core.LowerBaseConfiguration.Set(EBaseConfiguration.MilledGeneric);
                        if (gingiva.Contains("3DPrint", StringComparison.OrdinalIgnoreCase)) core.LowerBaseConfiguration.Set(EBaseConfiguration.Printed);
                    }
                }

                if (core.LowerBaseConfiguration.Value == Dental.CAD.Logic.Baltic.EBaseConfiguration.NoSelection)
                {
                    string? load = DataManager.Instance.GetData(EDataManagerDataType.Color_LowerJaw);
                    if (!string.IsNullOrEmpty(load) && !core.NoLowerLoad.Value) core.LowerBaseConfiguration.Set(EBaseConfiguration.MilledLoad);
                }

                if (core.LowerTeethConfiguration.Value == Dental.CAD.Logic.Baltic.ETeethConfiguration.NoSelection)
                {
                    string? teeth = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticTooth_LowerJaw);
                    if (!string.IsNullOrEmpty(teeth))
                    {
                        if (teeth.Contains("Mill", StringComparison.OrdinalIgnoreCase)) core.LowerTeethConfiguration.Set(ETeethConfiguration.Milled);
                        if (teeth.Contains("3DPrint", StringComparison.OrdinalIgnoreCase)) core.LowerTeethConfiguration.Set(ETeethConfiguration.Printed);
                        if (teeth.Contains("Pref", StringComparison.OrdinalIgnoreCase)) core.LowerTeethConfiguration.Set(ETeethConfiguration.PremanufacturedTeeth);
                    }
                }

                // Blanks are loaded right after the teethmaster so they match the current base
                // configuration. The last argument requests the configurable variant when the base
                // is MilledConfigurableLoad.
                if (!HistoryManager.Instance.IsStateLessCoreRestore)
                {
                    (this._upper, this._lower) = await Tools.Tools.GetTeethmasterAsync();

                    await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._upper, true, core.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);
                    await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._lower, false, core.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);

                    // Without both solbenor the step cannot work, so the view navigates back
                    // to the base item step.
                    if (this._upper == null || this._lower == null)
                        NavigateBackToHistory = typeof(IBaseItemViewModel);
                }
            }

            // Jaw world transforms are reset so manipulation starts from the untransformed pose.
            // D3D undo tracking is turned off while the step is shown because history items come
            // from CallbackAsync instead, and it is turned back on when the step is hidden.
            if (show)
            {
                target.GetRenderer<DentalMeshRenderer>(eDentalObject.Upper_Jaw_UMesh)?.ResetWorldTransform();
                target.GetRenderer<DentalMeshRenderer>(eDentalObject.Lower_Jaw_UMesh)?.ResetWorldTransform();

                target.AfterManipulatedAsync.Add(this.CallbackAsync);
                D3DAppUndoRedoProvider.Instance.Track.Set(false);
                target.Constraints.Set(D3DApp.EConstraints.Default);
            }
            else
            {
                target.AfterManipulatedAsync.Remove(this.CallbackAsync);
                D3DAppUndoRedoProvider.Instance.Track.Set(true);
            }

            // Drops any pending manipulation record so it cannot leak into a history item after
            // the visibility change.
            this._editedTeeth.Clear();

            await base.OnVisibilityChanged(show);

            // The teethmaster and teeth are disposed on both show and hide, so each show rebuilds
            // them from scratch. AwaitIfNonNull covers the case where no teethmaster exists.
            if (!HistoryManager.Instance.IsStateLessCoreRestore)
            {
                await (this._teethmaster?.DisposeAsync()).AwaitIfNonNull();

                this._teethmaster = null;
                await DisposeTeethAsync();
            }

            if (show)
            {
                if (!HistoryManager.Instance.IsStateLessCoreRestore)
                {
                    // A teethmaster is built only when an upper teethmaster was found.
                    // InitializeAsync must finish before its teeth are loaded.
                    if (this._upper != null)
                    {
                        LTSFolder folder = this._upper.LibraryFolder;

                        this._teethmaster = new EditableTeethmaster(folder, target)
                        {
                            ForceSymmetry = false,
                            SuppressMessages = true,
                        };
                        await this._teethmaster.InitializeAsync();

                        // For a jaw that ShowUJ or ShowLJ leaves hidden, that jaw's dent (slot 3
                        // or 2) collides from the opposite side. For a shown jaw, the dent
                        // collides from the same side and is patched with its gum (slot 1 or 0).
                        await LoadTeethOfAsync(this._teethmaster, t =>
                        {
                            if (!this.ShowUJ)
                            {
                                t.AddCollidersOppositeSide(target.GetRenderer<RendererBase>(GetInputSlotItem(3)));
                            }
                            else
                            {
                                eDentalObject d = GetInputSlotItem(3);
                                t.AddCollidersSameSide(target.GetRenderer<RendererBase>(d));
                                t.AddPatch(d, GetInputSlotItem(1));
                            }

                            if (!this.ShowLJ)
                            {
                                t.AddCollidersOppositeSide(target.GetRenderer<RendererBase>(GetInputSlotItem(2)));
                            }
                            else
                            {
                                eDentalObject d = GetInputSlotItem(2);
                                t.AddCollidersSameSide(target.GetRenderer<RendererBase>(d));
                                t.AddPatch(d, GetInputSlotItem(0));
                            }
                        });
                    }

                    // Teeth may be null here. The flag stays false in that case, so the
                    // teethmaster remains visible.
                    Teeth? teeth = this.Teeth.Value;
                    this._hasMoveableTeeth = teeth != null && teeth.HasMoveableTeeth;

                    // The teethmaster is always fixed and its OKE hidden. Its visibility and both
                    // of its jaws are shown only when there are no moveable teeth.
                    if (this._teethmaster != null)
                    {
                        await this._teethmaster.SetVisibleAsync(!this._hasMoveableTeeth);
                        await this._teethmaster.SetFixedAsync(true);
                        await this._teethmaster.SetShowLJAsync(!this._hasMoveableTeeth);
                        await this._teethmaster.SetShowUJAsync(!this._hasMoveableTeeth);
                        await this._teethmaster.SetOKEVisibleAsync(false);
                    }

                    // teeth is non-null here because the flag requires it. Turning on
                    // ExtHistoryManagement and subscribing ManipulatedTooth hands history
                    // recording to CallbackAsync.
                    if (this._hasMoveableTeeth)
                    {
                        await teeth!.Symmetry.SetAsync(true);
                        teeth.ExtHistoryManagement = true;
                        teeth.ManipulatedTooth += this.Teeth_ManipulatedTooth;
                    }

                    // Skipped while an articulator expand is focused, because SwitchFAAsync then
                    // owns the teeth styling. AfterShowedExpandsAsync applies the same check.
                    if (teeth != null && !this.ArticulatorExpand.Focused.ReadonlyValue && !this.ArticulatorSettingsExpand.Focused.ReadonlyValue)
                        await teeth.AfterRestorationAsync();
                }
                else
                {
                    // In a state-less core restore nothing is rebuilt; only the collision addon of
                    // the existing teeth is shown.
                    await (this.Teeth.Value?.ShowCollisionAddonAsync()).AwaitIfNonNull();
                }
            }

            // Articulator renderers are cleared on every visibility change. SwitchFAAsync assigns
            // them again once an articulator expand is focused.
            this.ArticulatorSettingsExpand.UpperRenderer.Set(null);
            this.ArticulatorSettingsExpand.LowerRenderer.Set(null);
            this.ArticulatorExpand.UpperRenderer.Set(null);
            this.ArticulatorExpand.LowerRenderer.Set(null);

            // Arrows are hidden while this step is visible and shown again when it is hidden.
            target.HideArrows.Set(show);
        }

        /// <summary>
        /// Repeats the AfterRestorationAsync call once the expands are shown, and only when neither
        /// articulator expand is focused.
        /// </summary>
        public override async Task AfterShowedExpandsAsync()
        {
            await base.AfterShowedExpandsAsync();

            Teeth? teeth = this.Teeth.Value;
            if (teeth != null && !this.ArticulatorExpand.Focused.ReadonlyValue && !this.ArticulatorSettingsExpand.Focused.ReadonlyValue)
                await teeth.AfterRestorationAsync();
        }

        /// <summary>
        /// Returns false if either milling blank fails to load or any cover mesh result is null or
        /// a null object. All work runs inside a busy region. Core objects are retained before the
        /// blanks are reloaded.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            bool status = true;
            using (new RegionByResource("Message_TeethPlacement_Executing"))
            {
                Dental.CAD.Logic.Baltic.BalticCore core = Dental.CAD.Logic.Baltic.BalticCore.Instance;

                Teeth? teeth = this.Teeth.Value;

                if (teeth != null)
                {
                    await teeth.RetainCoreObjectsAsync();
                }

                status &= await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._upper, true, core.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);
                status &= await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._lower, false, core.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);

                // PocketInformation is cleared on every execution, whether or not cover meshes are
                // computed.
                DataManager.Instance.ClearData(EDataManagerDataType.PocketInformation);

                // Offset comes from the upper teethmaster's cover mesh radius, then the lower
                // one's, then 0.25. Example: no upper teethmaster and a lower radius of 0.3 gives
                // 0.3.
                float offset = this._upper?.CoverMeshRadius ?? this._lower?.CoverMeshRadius ?? .25f;

                List<Task<eDentalObject?>> tasks = new List<Task<eDentalObject?>>();

                // A cover mesh is needed only for a shown jaw whose base is MilledLoad or
                // MilledConfigurableLoad. Example: a shown upper jaw with MilledLoad and a lower
                // jaw with Printed queue one task.
                if (this.ShowUJ && (core.UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad || core.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad))
                {
                    tasks.Add(TeethmasterExportVM.ComputeCoverMeshAsync(eDentalObject.HOLDER_38, eDentalObject.Upper_Gum_UMesh, offset));
                }

                if (this.ShowLJ && (core.LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad || core.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad))
                {
                    tasks.Add(TeethmasterExportVM.ComputeCoverMeshAsync(eDentalObject.HOLDER_37, eDentalObject.Lower_Gum_UMesh, offset));
                }

                // With no queued tasks the results array is empty, so status depends only on the
                // blank loads.
                eDentalObject?[] results = await tasks.WhenAllNonNull();
                if (results.Any(r => r == null || r.Value.IsNull())) status = false;
            }

            return status;
        }

        /// <summary>
        /// Enforces the base and teeth configuration constraints before reading the warnings. It
        /// then asks one confirmation per active warning in a fixed order, and the first one
        /// declined returns false without showing the rest. Each dialog has its own DialogID, from
        /// 1 to 6.
        /// </summary>
        protected override async Task<bool> ValidateAsync()
        {
            Dental.CAD.Logic.Baltic.BalticCore core = Dental.CAD.Logic.Baltic.BalticCore.Instance;
            Teeth? teeth = this.Teeth.Value;

            core.EnsureBaseConfigConstrains(teeth);
            core.EnsureTeethConfigConstraints(this.ArticulatorExpand);

            if (this.WarningUpperJawTeeth.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_UpperJawWarning_Title"), Resources.GetString("TransformTeeth_UpperJawWarning"), new DialogID(1))) return false;
            }

            if (this.WarningLowerJawTeeth.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_LowerJawWarning_Title"), Resources.GetString("TransformTeeth_LowerJawWarning"), new DialogID(2))) return false;
            }

            if (this.WarningUpperTeeth.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_UpperTeethWarning_Title"), Resources.GetString("TransformTeeth_UpperTeethWarning"), new DialogID(3))) return false;
            }

            if (this.WarningLowerTeeth.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_LowerTeethWarning_Title"), Resources.GetString("TransformTeeth_LowerTeethWarning"), new DialogID(4))) return false;
            }

            if (this.WarningUpperTeethLowerJaw.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_UpperTeethLowerJawWarning_Title"), Resources.GetString("TransformTeeth_UpperTeethLowerJawWarning"), new DialogID(5))) return false;
            }

            if (this.WarningLowerTeethUpperJaw.Value)
            {
                if (!await MainViewModel.ConfirmationDialog(Resources.GetString("TransformTeeth_LowerTeethUpperJawWarning_Title"), Resources.GetString("TransformTeeth_LowerTeethUpperJawWarning"), new DialogID(6))) return false;
            }

            return true;
        }

        /// <summary>
        /// Always true for this step.
        /// </summary>
        public override bool UsesBothJaws => true;

        /// <summary>
        /// A missing symmetry tag parses to false. The teeth receive their changes from the
        /// message's Matrix4x4 binary data. If an articulator expand is focused, SwitchFAAsync runs
        /// again so the restored teeth get the articulator styling.
        /// </summary>
        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            e.ParseSafely(TagSymmetry, out bool parsedSymmetry, false);
            await this.Symmetry.SetAsync(parsedSymmetry);

            await (this.Teeth.Value?.SetChangesAsync(e?.GetBinaryData<Matrix4x4>())).AwaitIfNonNull();

            if (this.ArticulatorExpand.Focused.ReadonlyValue || this.ArticulatorSettingsExpand.Focused.ReadonlyValue)
                await this.SwitchFAAsync();
        }

        /// <summary>
        /// Stores Symmetry under TagSymmetry with a case-insensitive key, which
        /// RestoreToolStateAsync reads back.
        /// </summary>
        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);
            parameters.AddOrReplaceNoCase(TagSymmetry, this.Symmetry.Value);
        }

        /// <summary>
        /// Called after each D3D manipulation and returns early when no tooth moved. Example:
        /// edited teeth named A and B produce "HistoryItem_Manipulate_Teeth:A, B", together with
        /// the current Teeth changes. The set is then cleared for the next manipulation.
        /// </summary>
        private async Task CallbackAsync()
        {
            if (!this._editedTeeth.Any()) return;

            string teeth = string.Join(", ", this._editedTeeth.Select(t => t.Name));

            await HistoryManager.AddHistoryItemAsync(this, string.Format("HistoryItem_Manipulate_Teeth:{0}", teeth), this.Teeth.Value!.GetChanges());

            this._editedTeeth.Clear();
        }

        /// <summary>
        /// Raised by the teeth for every manipulated tooth. Duplicates are absorbed by the set.
        /// </summary>
        private void Teeth_ManipulatedTooth(object? sender, EditableMeshRenderer e)
        {
            this._editedTeeth.Add(e);
        }


        /// <summary>
        /// Re-reads the solbenor and blanks before recording, so the history item matches the
        /// new configuration.
        /// </summary>
        public async Task AddConfigHistoryAsync()
        {
            (this._upper, this._lower) = await Tools.Tools.GetTeethmasterAsync();

            // The blank variant follows the current base configuration, so a switch to or from
            // MilledConfigurableLoad replaces the blank before the history item is written.
            await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._upper, true, Dental.CAD.Logic.Baltic.BalticCore.Instance.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);
            await Tools.Tools.LoadOrReplaceMillingBlankAsync(this._lower, false, Dental.CAD.Logic.Baltic.BalticCore.Instance.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad);

            await HistoryManager.AddHistoryItemAsync(this, "HistoryItem_SolbenorManuallyConfigured", this.Teeth.Value!.GetChanges(), null, true);
        }

        /// <summary>
        /// Slots 0 to 3 each get a fresh default Style. Any other slot returns null.
        /// </summary>
        public override Style GetStyle(int slot, eDentalObject o)
        {
            switch (slot)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return new Style();
            }

            return null!;
        }

        /// <summary>
        /// The two tool objects get opposite constructor flags driven by articulator focus, so
        /// focusing an articulator expand flips both. Both take Opacity with a factor override of
        /// 1. All other objects fall back to the base style.
        /// </summary>
        public override Style GetStyle(eToolObject o)
        {
            bool opaque = this.ArticulatorSettingsExpand.Focused.Value || this.ArticulatorExpand.Focused.Value;

            if (o == eToolObject.TOOLTOin_JobDefinition_Marg_Auto)
            {
                return new Style(!opaque)
                { Opacity = this.Opacity.Value, OpacityFactorOverride = 1f };
            }
            else if (o == eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto)
            {
                return new Style(opaque)
                { Opacity = this.Opacity.Value, OpacityFactorOverride = 1f };
            }

            return base.GetStyle(o);
        }

        /// <summary>
        /// Called by both articulator expands on focus changes and by RestoreToolStateAsync.
        /// Without a Teeth object it changes nothing. If the settings expand is focused it takes
        /// precedence over the articulator expand.
        /// </summary>
        private async Task SwitchFAAsync()
        {
            D3DApp target = App.Current.D3DMain;

            Teeth? teeth = this.Teeth.Value;
            if (teeth == null) return;

            RendererBase[] upperDsts = teeth.GetTeeth(true).ToArray();
            RendererBase[] lowerDsts = teeth.GetTeeth(false).ToArray();

            bool fa = this.ArticulatorSettingsExpand.Focused.Value || this.ArticulatorExpand.Focused.Value;

            // All individual tooth renderers get the same style, built from the negated focus
            // flag.
            Style toothStyle = new Style(!fa);

            foreach (RendererBase r in upperDsts)
            {
                await r.RefreshToStyle(toothStyle);
            }

            foreach (RendererBase r in lowerDsts)
            {
                await r.RefreshToStyle(toothStyle);
            }

            // Any old combined renderers are taken out of their fields and disposed first. Two
            // CorelessMeshRenderers are then created, added to VList, tagged with the Iso_Auto
            // tool object and marked lower or upper through OverrideIsUpper.
            if (fa)
            {
                //create combined objects
                if (Interlocked.Exchange(ref this._lowerTeeth, null) is RendererBase oldLower) await oldLower.DisposeAsync();
                if (Interlocked.Exchange(ref this._upperTeeth, null) is RendererBase oldUpper) await oldUpper.DisposeAsync();

                {
                    CorelessMeshRenderer r = new CorelessMeshRenderer(target);
                    target.VList.Add(r);
                    r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                    r.OverrideIsUpper = Dental.Utils.Core.ETernary.No;
                    await r.RefreshToStyle(new Style());
                    this._lowerTeeth = r;
                }

                {
                    CorelessMeshRenderer r = new CorelessMeshRenderer(target);
                    target.VList.Add(r);
                    r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                    r.OverrideIsUpper = Dental.Utils.Core.ETernary.Yes;
                    await r.RefreshToStyle(new Style());
                    this._upperTeeth = r;
                }
            }
            else
            {
                // Without focus the combined renderers are only disposed; both fields end up null.
                if (Interlocked.Exchange(ref this._lowerTeeth, null) is RendererBase lowerHdl) await lowerHdl.DisposeAsync();
                if (Interlocked.Exchange(ref this._upperTeeth, null) is RendererBase upperHdl) await upperHdl.DisposeAsync();
            }

            // Each combined renderer is composed of its jaw's individual tooth renderers. This
            // does nothing when the fields are null.
            this._upperTeeth?.ComposeOf(upperDsts);
            this._lowerTeeth?.ComposeOf(lowerDsts);

            // From here the lists hold the combined renderer, or nothing when no expand is
            // focused.
            upperDsts = this._upperTeeth == null ? System.Array.Empty<RendererBase>() : new RendererBase[] { (this._upperTeeth)! };
            lowerDsts = this._lowerTeeth == null ? System.Array.Empty<RendererBase>() : new RendererBase[] { (this._lowerTeeth)! };

            eDentalObject uDent = GetInputSlotItem(3);
            eDentalObject lDent = GetInputSlotItem(2);
            eDentalObject uGum = GetInputSlotItem(1);
            eDentalObject lGum = GetInputSlotItem(0);

            // An antagonist jaw replaces its list with that jaw's dent renderer. Example: a lower
            // antagonist with no focus makes lowerDsts the slot 2 renderer even though _lowerTeeth
            // is null.
            bool isLowerJawAntagonist = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
            bool isUpperJawAntagonist = DataManager.Instance.GetConditionValue("antagonistupperjaw");

            if (isLowerJawAntagonist)
            {
                lowerDsts = new[] { (target.GetRenderer<RendererBase>(lDent))! };
            }

            if (isUpperJawAntagonist)
            {
                upperDsts = new[] { (target.GetRenderer<RendererBase>(uDent))! };
            }

            // Every target has its additional states reset, its lookup texture set to 0 and its
            // graphics reset before the branch below restyles it.
            foreach (RendererBase r in lowerDsts)
            {
                await r.ResetAdditionalStatesAsync();
                r.LookupTextureID = 0;

                await r.RefreshToStyle(Style.ResetGraphics, true);
            }

            foreach (RendererBase r in upperDsts)
            {
                await r.ResetAdditionalStatesAsync();
                r.LookupTextureID = 0;

                await r.RefreshToStyle(Style.ResetGraphics, true);
            }

            // Here the articulator expand's opacity is set to 0 and the settings expand's to 1, so
            // only the settings expand is shown.
            if (this.ArticulatorSettingsExpand.Focused.Value)
            {
                await this.ArticulatorExpand.SetOpacityAsync(0f);
                await this.ArticulatorSettingsExpand.SetOpacityAsync(1f);

                // Tags the targets with Iso_Auto and registers lower and upper as colliding
                // objects. The lower gum and dent become extra moving objects. The combined
                // renderer, or the antagonist dent, is assigned per jaw. Finally gum states are
                // reset and the occlusion collision removal preview runs.
                async Task UpdateArticulatorAsync(ArticulatorExpand ae)
                {
                    foreach (RendererBase r in lowerDsts)
                    {
                        r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                        await r.RefreshToStyle(new Style());
                    }

                    foreach (RendererBase r in upperDsts)
                    {
                        r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                        await r.RefreshToStyle(new Style());
                    }

                    await ae.SetCollidingObjectsAsync(lowerDsts, upperDsts);

                    RendererBase[]? extraRs = new[] { lGum, lDent }.Select(d => target.GetRenderer<RendererBase>(d)).ToArray();

                    await ae.SetExtraMovingObjectsAsync(extraRs);

                    ae.UpperRenderer.Set(!isUpperJawAntagonist ? this._upperTeeth : target.GetRenderer<RendererBase>(uDent));
                    ae.LowerRenderer.Set(!isLowerJawAntagonist ? this._lowerTeeth : target.GetRenderer<RendererBase>(lDent));

                    RendererBase? lGumR = target.GetRenderer<RendererBase>(lGum);
                    if (lGumR != null) await lGumR.ResetAdditionalStatesAsync();

                    RendererBase? uGumR = target.GetRenderer<RendererBase>(uGum);
                    if (uGumR != null) await uGumR.ResetAdditionalStatesAsync();

                    await ae.PreviewOcclusionCollisionRemovalAsync();
                }

                await UpdateArticulatorAsync(this.ArticulatorSettingsExpand);
            }
            else if (this.ArticulatorExpand.Focused.Value)
            {
                await this.ArticulatorSettingsExpand.SetOpacityAsync(0f);
                await this.ArticulatorExpand.SetOpacityAsync(0f);

                // Same steps as the local function in the settings branch, applied to
                // ArticulatorExpand.
                async Task UpdateArticulatorAsync(ArticulatorExpand ae)
                {
                    foreach (RendererBase r in lowerDsts)
                    {
                        r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                        await r.RefreshToStyle(new Style());
                    }

                    foreach (RendererBase r in upperDsts)
                    {
                        r.CurrentToolObject = eToolObject.TOOLTOin_TeethConfiguration_Iso_Auto;
                        await r.RefreshToStyle(new Style());
                    }

                    await ae.SetCollidingObjectsAsync(lowerDsts, upperDsts);

                    RendererBase[]? extraRs = new[] { lGum, lDent }.Select(d => target.GetRenderer<RendererBase>(d)).ToArray();

                    await ae.SetExtraMovingObjectsAsync(extraRs);

                    ae.UpperRenderer.Set(!isUpperJawAntagonist ? this._upperTeeth : target.GetRenderer<RendererBase>(uDent));
                    ae.LowerRenderer.Set(!isLowerJawAntagonist ? this._lowerTeeth : target.GetRenderer<RendererBase>(lDent));

                    RendererBase? lGumR = target.GetRenderer<RendererBase>(lGum);
                    if (lGumR != null) await lGumR.ResetAdditionalStatesAsync();

                    RendererBase? uGumR = target.GetRenderer<RendererBase>(uGum);
                    if (uGumR != null) await uGumR.ResetAdditionalStatesAsync();

                    await ae.PreviewOcclusionCollisionRemovalAsync();
                }

                await UpdateArticulatorAsync(this.ArticulatorExpand);
            }
            else
            {
                await this.ArticulatorSettingsExpand.SetOpacityAsync(0f);
                await this.ArticulatorExpand.SetOpacityAsync(0f);

                await this.ArticulatorExpand.SetCollidingObjectsAsync(null, null);
                await this.ArticulatorExpand.SetExtraMovingObjectsAsync(null);

                await this.ArticulatorSettingsExpand.SetCollidingObjectsAsync(null, null);
                await this.ArticulatorSettingsExpand.SetExtraMovingObjectsAsync(null);

                foreach (RendererBase r in lowerDsts)
                {
                    r.CurrentToolObject = eToolObject.NULL;
                    await r.RefreshToStyle(new Style());
                    await teeth.RestoreStyleAsync(r);
                }

                foreach (RendererBase r in upperDsts)
                {
                    r.CurrentToolObject = eToolObject.NULL;
                    await r.RefreshToStyle(new Style());
                    await teeth.RestoreStyleAsync(r);
                }

                await teeth.AfterRestorationAsync();
            }
        }

    }
}
