/*
 * Configures the articulator expand for the virtual-articulator settings step, overriding the
 * base's help ID, icon, license and preview flags while passing constructor arguments to the base
 * unchanged.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Articulator;
using System;
using System.Numerics;
using System.Threading.Tasks;
using Windows.UI;

#nullable enable
namespace Dental.CAD.ViewModels.Expands
{
    public class ArticulatorSettingsExpand : ArticulatorExpand
    {
        public override string HelpIDOverride => "Step_VirtualArticulator";

        public ArticulatorSettingsExpand(ToolViewModelBase root, Func<Task>? responseAsync = null, ISyncPropertyByType<bool>? active = null, Func<Task>? hackAsync = null)
            : base(root, responseAsync, active, hackAsync)
        {
        }

        public override string ExpandType => "Expand_ArticulatorSettingsExpand";

        /// <summary>
        /// Only a Baltic.TeethmasterViewModel root gets the alternate icon key; any other root gets
        /// the same key as ExpandType.
        /// </summary>
        public override string ExpandIcon => Root is Baltic.TeethmasterViewModel ? "Expand_ArticulatorSettingsExpand2" : "Expand_ArticulatorSettingsExpand";

        /// <summary>
        /// This step turns off both the collision-removal preview and, below, dynamic occlusion.
        /// </summary>
        protected override bool PreviewCollisionRemoval => false;

        protected override bool DynamicOcclusionAllowed => false;

        public override EAppMode? License => EAppMode.Teeth360;

        /// <summary>
        /// Refreshes visibility through the articulator's RefreshVisibility2Async instead of the
        /// base class's refresh.
        /// </summary>
        protected override Task RefreshVisibilityAsync(Articulator a) => a.RefreshVisibility2Async();
    }
}
