using Dental.VisLibPP;

namespace Dental.VisLib.Core;

public class TemporaryDentalCopy : TemporaryDentalHandle
{
    public TemporaryDentalCopy(
        DispatchedParallelTask t,
        Dental.VisLibPP.Core.eDentalObject flags,
        Dental.VisLibPP.Core.eDentalObject src) : base(t, flags)
    {
        // Copies only when the base constructor produced a handle; a copy failure is reported
        // through the task rather than thrown.
        if (!Handle.IsNull())
        {
            t.FailTaskIf(Core3D_WinRT.API.copy((ulong)src, Cast), nameof(Core3D_WinRT.API.copy), src);
        }
    }

    /// <summary>
    /// A copy of o in a temporary handle of the same type as o.
    /// </summary>
    public TemporaryDentalCopy(DispatchedParallelTask t, Dental.VisLibPP.Core.eDentalObject o)
        : this(t, o & Dental.VisLibPP.Core.eDentalObject.TypeMask, o)
    {
    }
}
