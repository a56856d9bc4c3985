namespace Dental.VisLibPP.Core;

/// <summary>
/// Placement of the OKET occlusal plane relative to the articulator: the shift along Y and along
/// Z, in millimetres, applied to its parts and to the occlusal plane renderer.
/// </summary>
public static class OKETConfig
{
    public static float YShift { get; set; }

    public static float ZShift { get; set; }
}
