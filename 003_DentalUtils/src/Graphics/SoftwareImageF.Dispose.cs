namespace Dental.Utils.Graphics;

public partial class SoftwareImageF : IDisposable
{
    /// <summary>
    /// The pixels live in a managed array, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
