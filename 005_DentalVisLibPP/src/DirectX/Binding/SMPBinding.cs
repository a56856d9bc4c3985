/*
 * Attaches a sampler to a shader slot when constructed, and Unbind clears that slot by binding
 * null. The constructor is private, so instances come only from the Generate overloads, which take
 * the sampler directly or read it from a handle. An invalid sampler is logged and left unbound.
 */
using Dental.Utils.Core;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// A GPU binding that represents a SMP (Sampler) binding!
/// </summary>
public class SMPBinding : BaseGPUBinding
{
    private readonly DX_Sampler _sampler;
    
    private SMPBinding(DX_Sampler sampler, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _sampler = sampler;

        // No null guard comes before this read, so a sampler must be supplied.
        if (_sampler.Invalid)
        {
            RunningLog.Instance.WriteLine($"Sampler Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }
        
        _sampler.Bind(Shader, Slot);
    }

    public static SMPBinding Generate(SafeDisposedHandle<DX_Sampler> res, DX_Shader_Base shader, string slot)
    {
        return new SMPBinding(res.Value, shader, slot);
    }
    
    public static SMPBinding Generate(DX_Sampler res, DX_Shader_Base shader, string slot)
    {
        return new SMPBinding(res, shader, slot);
    }

    protected override void Unbind()
    {
        if (_sampler.Invalid)
        {
            RunningLog.Instance.WriteLine($"Sampler Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }
        
        _sampler.Bind(Shader, null);
    }
}
