using System.Threading.Tasks;

namespace Dental.VisLibPP.DirectX.Controls
{
    /// <summary>
    /// Base of the 3D applications: the one of the main window (BaseInstance), the requests of a
    /// new frame and of restyling every object, and the screenshot settings.
    /// </summary>
    public abstract partial class D3DApplicationBase
    {
        public static D3DApplicationBase BaseInstance;

        public abstract void RequestUpdate();

        public abstract Task RefreshStylesOfAllAsync();
    }
}
