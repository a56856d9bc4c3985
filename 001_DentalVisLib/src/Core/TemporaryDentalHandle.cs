using System;
using Dental.VisLibPP;

namespace Dental.VisLib.Core;

public class TemporaryDentalHandle : IDisposable
{

    private readonly DispatchedParallelTask _owner;

    private Dental.VisLibPP.Core.eDentalObject _handle;

    /// <summary>
    /// Creates a temporary dental handle by taking ownership of an existing handle.
    /// The extra flag only distinguishes this overload from the public constructor.
    /// </summary>
    private TemporaryDentalHandle(DispatchedParallelTask t, Dental.VisLibPP.Core.eDentalObject o, bool /*unused*/ fake)
    {
        _handle = o;
        _owner = t;
        // Registering the handle with the task ties its lifetime to that task.
        _owner.AddOutput(_handle); // This is temporary handle.
    }

    /// <summary>
    /// Creates a new temporary dental handle with the specified flags.
    /// </summary>
    /// <param name="t">The task that will own this handle</param>
    /// <param name="flags">The dental object type flags; a plain mesh when none are given</param>
    public TemporaryDentalHandle(DispatchedParallelTask t, Dental.VisLibPP.Core.eDentalObject flags = Dental.VisLibPP.Core.eDentalObject.Mesh)
    {
        var result = t.FailTaskIf(Core3D_WinRT.API.createCustomHandle((ulong)flags, out ulong handle), nameof(Core3D_WinRT.API.createCustomHandle), flags);
        // FailTaskIf returns true on failure; the handle stays zero and construction throws, so no
        // unowned object escapes.
        if (result)
        {
            _handle = 0;
            throw new NullReferenceException($"{nameof(TemporaryDentalHandle)} *** Couldn't create temporary dental handle. Fail.");
        }
        // Converts the raw id from the C API into the typed handle before it is registered with
        // the owner.
        _handle = handle.Cast();

        _owner = t;
        _owner.AddOutput(_handle); // This is temporary handle.
    }

    /// <summary>
    /// Gets the underlying dental object handle.
    /// </summary>
    public Dental.VisLibPP.Core.eDentalObject Handle => _handle;

    /// <summary>
    /// Gets the handle value as an unsigned 64-bit integer for C API calls.
    /// </summary>
    public ulong Cast => (ulong)_handle;

    /// <summary>
    /// Disposes of the temporary handle, destroying the underlying dental object.
    /// </summary>
    public void Dispose()
    {
        // Handle is zeroed after destruction, so repeated Dispose calls destroy the object only
        // once.
        if (_handle.IsNull()) return; // Already disposed
        _owner.SafeDestroyObject(_handle);
        _handle = 0;
    }

    /// <summary>
    /// Creates a new temporary handle that shares the same underlying handle but with a different owner task.
    /// This is useful for transferring ownership of a handle between tasks.
    /// </summary>
    public TemporaryDentalHandle Reown(DispatchedParallelTask t)
    {
        var reowned = new TemporaryDentalHandle(t, _handle, true);
        _handle = 0;
        return reowned;
    }
}
