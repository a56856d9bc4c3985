namespace Dental.VisLibPP.Core.Algorithm
{
    /// <summary>
    /// Supplies a hash code separate from GetHashCode, used where a custom hash is needed.
    /// </summary>
    public interface IHashCode
    {
        /// <summary>
        /// Equal objects are expected to give equal values.
        /// </summary>
        int NiceHashCode { get; }
    }
}
