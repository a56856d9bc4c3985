/*
 * Declares a named component and a panel model that refreshes its 3D preview asynchronously and is
 * bound to a D3DApp.
 */
using System.Threading.Tasks;

namespace Dental.VisLibPP.DirectX.Controls
{
    public interface IComponent
    {
        string Name {get;set;}
    }

    public interface ID3DPanelModel
    {
        Task Update3DPreviewAsync();

        void SetContextPanel(Dental.VisLibPP.Application3D.D3DApp p);
    }
}
