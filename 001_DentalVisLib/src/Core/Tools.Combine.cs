using System.Collections.Generic;
using System.Linq;
using Core3D_WinRT;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Core;

public static partial class Tools
{
    /// <summary>
    /// Puts the meshes of the task's read inputs together, as they stand (no union), into dst; what
    /// dst held is replaced.
    /// </summary>
    public static void CombineAndReplace(DispatchedParallelTask t, eDentalObject dst)
    {
        var vs = new List<float>();
        var fs = new List<int>();
        foreach (var src in t.InputsR)
        {
            if (t.FailTaskIf(API.getMesh((ulong)src, out var mesh), nameof(API.getMesh), src))
                return;
            // Face indices of each mesh are shifted past the vertices already gathered.
            var prev = vs.Count / 3;
            vs.AddRange(mesh.Vertices);
            fs.AddRange(mesh.Faces.Select(i => i + prev));
        }
        SetMeshImpl(t, dst, vs.ToArray(), fs.ToArray(), false);
    }
}
