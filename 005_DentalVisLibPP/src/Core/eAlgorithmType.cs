namespace Dental.VisLibPP.Core
{
    /// <summary>
    /// Smoothing kind handed to the engine's smoothMesh as its r argument. Scale-dependent
    /// smoothing weighs each neighbour by its edge length, so a mesh is smoothed without its
    /// triangles drifting toward a uniform size.
    /// </summary>
    public enum eAlgorithmType : uint
    {
        SCALE_DEPENDENT = 1
    }
}
