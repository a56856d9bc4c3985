using Microsoft.UI.Xaml.Controls;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// The panel the thumbnail generation's D3DViewerApp is made on.
    /// </summary>
    public partial class D3DViewerPanel : SwapChainPanel
    {
        public D3DViewerApp? App { get; private set; }

        /// <summary>
        /// Makes the panel's 3D application, once.
        /// </summary>
        public void LoadDX() => App ??= new D3DViewerApp(this);
    }
}
