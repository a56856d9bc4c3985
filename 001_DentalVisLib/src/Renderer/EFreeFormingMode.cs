namespace Dental.VisLib.Renderer
{
    /// <summary>
    /// What a free-forming brush stroke does to the surface under it.
    /// </summary>
    public enum EFreeFormingMode
    {
        Add,
        Remove,
        Flatten,
        Smooth,
    }
}
