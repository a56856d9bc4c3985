/*
 * Holds a polyline of 3D points read from whitespace-separated text and samples it by a parameter
 * from 0 to 1, interpolating linearly between neighbouring points. TrajectoryManager caches parsed
 * trajectories in a static, lock-guarded dictionary keyed by lower-cased path, so repeated loads
 * of one file share an instance.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.FileFormats;

public class Trajectory
{
    private Vector3[] _points = null!;

    public Trajectory(string contents)
    {
        ParseContent(contents);
    }

    public Vector3[] Points => _points;
    
    private void ParseContent(string contents)
    {
        // Any whitespace, including line breaks, separates tokens, so points need not be one per
        // line. One or two leftover tokens at the end are dropped.
        var data     = contents.Split(new[]{' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
        var numLines = data.Length / 3;

        _points = new Vector3[numLines];
        
        var dataIndex = 0;
        for (var i = 0; i < numLines; i++)
        {
            var x    = FileFormatsUtils.ParseFailSafeF(data[dataIndex++]);
            var y    = FileFormatsUtils.ParseFailSafeF(data[dataIndex++]);
            var z    = FileFormatsUtils.ParseFailSafeF(data[dataIndex++]);
            _points[i] = new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// t spreads evenly over segments by index, not by length. With 5 points and t = 0.3, ss = 1.2,
    /// so the result is 0.8 × point 1 + 0.2 × point 2.
    /// </summary>
    public Vector3 Interpolate(float t)
    {
        // out of range:
        if (t <= 0)
        {
            return _points[0];
        }
        if (t >= 1)
        {
            return _points[_points.Length - 1];
        }
        
        // in range:
        var ss = t * (_points.Length - 1);
        var i0 = (int) ss;
        ss -= i0;

        // Catches float rounding that lands exactly on the last index. The fraction is then 0 and
        // becomes 1, so the result is the last point.
        if (i0 == _points.Length - 1)
        {
            i0--;
            ss = 1 - ss;
        }

        return _points[i0] * (1 - ss) + _points[i0 + 1] * ss;
    }
}

public static class TrajectoryManager
{
    private static readonly Dictionary<string, Trajectory> Trajectories = new();

    public static async Task<Trajectory> Load(string path)
    {
        path  = Legacy.PrependIfNotRooted(path);
        path = path.ToLowerInvariant();
        // The lock is not held during the file read, so two loads of one path can both read the
        // file. The second caller leaves the first stored instance in the cache but returns its
        // own.
        lock (Trajectories)
        {
            if (Trajectories.ContainsKey(path))
            {
                return Trajectories[path];
            }
        }
        
        var ret = new Trajectory(await DataStorage.ReadTextFileAsync(await LTSFile.GetFileFromPathAsync(path)));
        
        lock (Trajectories)
        {
            if(!Trajectories.ContainsKey(path))
            {
                Trajectories.Add(path, ret);
            }
            else
            {
                RunningLog.Instance.WriteLine($"TrajectoryManager: Trajectory '{path}' already exists.");
            }
        }
        return ret;
    }
    
    /// <summary>
    /// Only lower-cases the name, so it matches only when the name is given in the same form that
    /// Load stores.
    /// </summary>
    public static Trajectory? Get(string name)
    {
        lock (Trajectories)
        {
            return Trajectories.ContainsKey(name.ToLowerInvariant()) ? Trajectories[name.ToLowerInvariant()] : null;
        }
    }
}
