namespace Dental.VisLibPP.Application3D
{
    public partial class MorphologyKernel
    {
        /// <summary>
        /// A kernel by the radius that says what becomes of a voxel with foreground within the
        /// radius and of one without.
        /// </summary>
        public MorphologyKernel(decimal radiusInMMs, EMorphologyResult hasForeground, EMorphologyResult noForeground)
        {
            RadiusInMMs = radiusInMMs;
            HasForeground = hasForeground;
            NoForeground = noForeground;
        }
    }
}
