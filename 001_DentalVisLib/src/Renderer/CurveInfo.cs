/*
 * Holds one curve's sampled points with its sampling rate, closed flag and info text; only Points
 * is filled after construction.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Dental.VisLib.Renderer
{
    public class CurveInfo
    {
        public readonly bool Closed;
        public readonly string Info;
        public readonly float SamplingRate;
        /// <summary>
        /// Starts empty; the list itself is fixed, but callers add or remove points.
        /// </summary>
        public readonly List<Vector3> Points = new List<Vector3>();

        public CurveInfo(float samplingRate, bool closed, string info)
        {
            Closed = closed;
            Info = info;
            SamplingRate = samplingRate;
        }
    }
}
