/*
 * Binds a DX_Resource as an unordered access view at the named slot when built, and Unbind
 * releases it by passing a null slot. Instances come only from the Generate overloads, which take
 * the resource or a handle around it. Null resources are skipped silently, and invalid ones are
 * logged instead of bound.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX._3D;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// A GPU binding that represents a UAV (unordered access view) binding!
/// </summary>
public class UAVBinding : BaseGPUBinding
{
    private readonly DX_Resource _res;
    
    private UAVBinding(DX_Resource res, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _res = res;
        
        if (_res == null)
            return;
        if (_res.Invalid)
        {
            RunningLog.Instance.WriteLine(
                $"UAV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }
        
        // The third argument is 0 both here and in Unbind, and Slot is passed through unchanged as
        // a string.
        _res.BindUAV(Shader, Slot, 0);
    }
    
    public static UAVBinding Generate<T>(SafeDisposedHandle<T> res, DX_Shader_Base shader, string slot) where T : DX_Resource
    {
        return new UAVBinding(res.Value, shader, slot);
    }
    
    public static UAVBinding Generate<T>(T res, DX_Shader_Base shader, string slot) where T : DX_Resource
    {
        return new UAVBinding(res, shader, slot);
    }

    protected override void Unbind()
    {
        if (_res == null)
            return;
        
        if (_res.Invalid)
        {
            RunningLog.Instance.WriteLine(
                $"UAV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }
        
        _res.BindUAV(Shader, null, 0);
    }
}
