using Dental.VisLibPP.DirectX.Buffers;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// Non-generic base, so callers can let the compiler infer T from the buffer and can hold any
/// constant buffer binding.
/// </summary>
public abstract class CBVBinding : BaseGPUBinding
{
    protected CBVBinding(string slot, DX_Shader_Base shader)
        : base(slot, shader)
    {
    }

    public static CBVBinding<T> Generate<T>(DX_Buffer_Constant<T> res, DX_Shader_Base shader, string slot) where T : unmanaged
    {
        return new CBVBinding<T>(res, shader, slot);
    }
}

/// <summary>
/// A GPU binding that represents a CBV (constant buffer view) binding!
/// </summary>
public class CBVBinding<T> : CBVBinding where T : unmanaged
{
    private readonly DX_Buffer_Constant<T> _res;

    public CBVBinding(DX_Buffer_Constant<T> res, DX_Shader_Base shader, string slot)
        : base(slot, shader)
    {
        _res = res;

        // A null or invalid buffer is not bound, and Unbind then leaves the slot alone.
        if (_res == null || _res.Invalid || !Shader.Ready)
            return;

        Shader.SetConstantBuffer(Slot, _res.ExtBuffer);
    }

    protected override void Unbind()
    {
        if (_res == null || _res.Invalid || !Shader.Ready)
            return;

        Shader.SetConstantBuffer(Slot, null);
    }
}
