using System;

namespace Dental.VisLibPP.DirectX.Binding;

/// <summary>
/// Base of the scoped GPU bindings: a resource is bound to a shader slot when the binding is made
/// and unbound again when it is disposed (the end of a using block).
/// </summary>
public abstract class BaseGPUBinding : IDisposable
{
    protected readonly string Slot;
    protected readonly DX_Shader_Base Shader;
    private bool _disposed;

    protected BaseGPUBinding(string slot, DX_Shader_Base shader)
    {
        Slot = slot;
        Shader = shader;
    }

    protected abstract void Unbind();

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        Unbind();
    }
}
