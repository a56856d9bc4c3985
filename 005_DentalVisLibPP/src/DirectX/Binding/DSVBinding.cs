/*
 * Wraps a depth-stencil texture so that building the binding attaches it to a shader and the
 * Unbind override detaches it again. The Generate helpers accept either the texture or a handle
 * holding it, and T is inferred from the argument. A null texture makes both steps do nothing, and
 * an invalid one is only logged, never bound.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX._2D;

namespace Dental.VisLibPP.DirectX.Binding;

public class DSVBinding
{
    public static DSVBinding<T> Generate<T>(DX_Texture2D_DS<T> res, DX_Shader_Base shader, string slot = "0") where T : unmanaged
    {
        return new DSVBinding<T>(res, shader, slot);
    }

    public static DSVBinding<T> Generate<T>(SafeDisposedHandle<DX_Texture2D_DS<T>> res, DX_Shader_Base shader, string slot = "0") where T : unmanaged
    {
        return new DSVBinding<T>(res.Value, shader, slot);
    }
}

/// <summary>
/// A GPU binding that represents a DSV (depth stencil view) binding!
/// </summary>
public class DSVBinding<T> : BaseGPUBinding where T : unmanaged
{
    private readonly DX_Texture2D_DS<T> _res;
    
    public DSVBinding(DX_Texture2D_DS<T> res, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _res = res;

        if (_res != null)
        {
            if (_res.Invalid)
            {
                RunningLog.Instance.WriteLine(
                    $"DSV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
                return;
            }

            // Binding passes a fixed 1 and Unbind passes -1; the slot string appears only in the
            // log messages.
            _res.BindDSV(Shader, 1);
        }
    }

    protected override void Unbind()
    {
        if (_res != null)
        {
            if (_res.Invalid)
            {
                RunningLog.Instance.WriteLine(
                    $"DSV Binding ('{Slot}') operates on invalid object. This may cause a trouble.");
                return;
            }

            _res.BindDSV(Shader, -1);
        }
    }
}
