/*
 * Extends the async resource register with a Direct3D target and device; Device falls back to the
 * target's device when none was given.
 */
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;

namespace Dental.VisLibPP.FileFormats;

public abstract class AsyncGPUResourceManager<T1, T2>(D3DApp target, DX_Device device, uint maximumCapacity) : AsyncResourceRegister<T1, T2>(maximumCapacity) where T1: RegisterItem<T2>, new()
{
  readonly DX_Device _device = device;
  protected readonly D3DApp Target = target;
  protected DX_Device Device => _device ?? Target.Device;
}
