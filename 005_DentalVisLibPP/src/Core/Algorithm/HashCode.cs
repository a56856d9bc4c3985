namespace Dental.VisLibPP.Core.Algorithm
{
    /// <summary>
    /// Combines content hash codes, so a hash over many parts depends on each part and its order.
    /// </summary>
    public static class HashCode
    {
        public static int JoinHashCodes(this int a, int b)
        {
            unchecked
            {
                return a * 31 + b;
            }
        }
    }
}
