/*
 * A renderer that reports its item count and runs a compute shader on a context, with carving
 * arguments passed in a constant buffer.
 */
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;

namespace Dental.VisLibPP.Renderers;

public interface INegativeVolume : IRenderer, Dental.Utils.Core.IAsyncDisposable
{
	int GetNumberOfItems();
	void Execute(DX_Shader_Compute shader, DX_Context ic,
		DX_Buffer_Constant<GPUCarvingArgs> pBuffer);
}
