using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.VisLib.Core
{
    public partial class StateMachine
    {
        /// <summary>
        /// Whether a CAM may be started from the export.
        /// </summary>
        public readonly Property<bool> IsStartableCAMProperty = new Property<bool>(null, true);
    }
}
