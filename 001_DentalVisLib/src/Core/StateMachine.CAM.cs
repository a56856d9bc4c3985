using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.VisLib.Core
{
    public partial class StateMachine
    {
        public const string StartCAMAttribute = "startcam";

        /// <summary>
        /// Whether a CAM may be started from the export.
        /// </summary>
        public readonly Property<bool> IsStartableCAMProperty = new Property<bool>(null, true);

        /// <summary>
        /// Sets the CAM start flag, so the steps waiting on it can go on.
        /// </summary>
        public Task StartCAMFlagsSetterAsync()
        {
            AddAttribute(StartCAMAttribute);
            return Task.CompletedTask;
        }
    }
}
