/*
 * Binds any DX_Resource as a shader resource view at the named slot on construction, and Unbind
 * releases it by passing a null slot. The private constructor is reached only through the Generate
 * overloads, which take the resource directly or through a handle while keeping the concrete
 * resource type generic. A null resource turns both steps into no-ops, and an invalid one is
 * logged without being bound.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX._3D;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// A GPU binding that represents a SRV (shader resource view) binding!
/// </summary>
public class SRVBinding : BaseGPUBinding
{
    private readonly DX_Resource _res;
    
    private SRVBinding(DX_Resource res, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _res = res;

        if (_res != null)
        {
            if (_res.Invalid)
            {
                RunningLog.Instance.WriteLine(
                    $"SRV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
                return;
            }

            _res.BindSRV(Shader, Slot);
        }
    }
    
    public static SRVBinding Generate<T>(SafeDisposedHandle<T> res, DX_Shader_Base shader, string slot) where T : DX_Resource
    {
        return new SRVBinding(res.Value, shader, slot);
    }
    
    public static SRVBinding Generate<T>(T res, DX_Shader_Base shader, string slot) where T : DX_Resource
    {
        return new SRVBinding(res, shader, slot);
    }

    protected override void Unbind()
    {
        if (_res != null)
        {
            if (_res.Invalid)
            {
                RunningLog.Instance.WriteLine(
                    $"SRV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
                return;
            }

            // Null in place of the slot is how this binding releases the view.
            _res.BindSRV(Shader, null);
        }
    }
}
