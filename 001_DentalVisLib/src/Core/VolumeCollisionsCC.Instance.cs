namespace Dental.VisLib.Core
{
    public partial class VolumeCollisionsCC
    {
        /// <summary>
        /// Singleton implementation, as the other computation caches have it.
        /// </summary>
        public static VolumeCollisionsCC Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly VolumeCollisionsCC SingletonInstance;

            static Nested()
            {
                SingletonInstance = new VolumeCollisionsCC();
            }
        }
    }
}
