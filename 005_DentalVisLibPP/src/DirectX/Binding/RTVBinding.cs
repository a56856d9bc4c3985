using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX._2D;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// Non-generic base so callers can let the compiler infer T from the texture and can hold any
/// render target binding.
/// </summary>
public abstract class RTVBinding : BaseGPUBinding
{
	protected RTVBinding(string slot, DX_Shader_Base shader)
		: base(slot, shader)
	{
	}

	public static RTVBinding<T> Generate<T>(DX_Texture2D_RT<T> res, DX_Shader_Base shader, string slot = "0") where T : unmanaged
	{
		return new RTVBinding<T>(res, shader, slot);
	}
	
	public static RTVBinding<T> Generate<T>(SafeDisposedHandle<DX_Texture2D_RT<T>> res, DX_Shader_Base shader, string slot = "0") where T : unmanaged
	{
		// Reads the handle's value at construction; later changes to the handle do not affect this
		// binding.
		return new RTVBinding<T>(res.Value, shader, slot);
	}	
};

/// <summary>
/// A GPU binding that represents a RTV (render target view) binding!
/// </summary>
public class RTVBinding<T> : RTVBinding where T : unmanaged
{
    private readonly DX_Texture2D_RT<T> _res;
    
    public RTVBinding(DX_Texture2D_RT<T> res, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _res = res;

        if (_res == null)
            return;
        
        if (_res.Invalid)
        {
            RunningLog.Instance.WriteLine(
                $"RTV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }

        // A slot that does not parse as an integer falls back to render target 0, so a misspelled
        // slot silently binds at 0.
        var slotIdx = Slot.AsInt() ?? 0;
        _res.BindRTV(Shader, slotIdx);
    }

    protected override void Unbind()
    {
        if (_res == null)
            return;
        
        if (_res.Invalid)
        {
            RunningLog.Instance.WriteLine(
                $"RTV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
            return;
        }

        // -1 unbinds; a null texture makes both bind and unbind a no-op.
        _res.BindRTV(Shader, -1);
    }
}
