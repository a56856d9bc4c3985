/*
 * Enums for the kind of pointer interaction being handled and the screen area a renderer occupies.
 */
namespace Dental.Utils.Interaction
{
    public enum EInteractionType
    {
        PointerPressed = 0,
        PointerMoved = 1,
        PointerReleased = 2,
        MouseCursor = 3,
        Nothing = 4,
    }

    /// <summary>
    /// Values run from 0 to 12 without gaps.
    /// </summary>
    public enum ERendererPosition
    {
        Global = 0,
        UpperHalf = 1,
        LowerHalf = 2,
        ScannerSnapshot = 3,
        RightUpperQuadrant = 4,
        RightLowerQuadrant = 5,
        LeftUpperQuadrant = 6,
        LeftLowerQuadrant = 7,
        LeftHalf = 8,
        RightHalf = 9,
        RightLowerSedecimant = 10,
        Preview = 11,
        EXTENSION_CTR1 = 12,
    }
}
