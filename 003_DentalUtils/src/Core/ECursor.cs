/*
 * Cursor shapes. Undefined is -1, so default(ECursor) is Arrow.
 */
namespace Dental.Utils.Core
{
    public enum ECursor
    {
        Undefined = -1,
        Arrow = 0,
        Wait = 1,
        Cross = 2,
        SizeAll = 3,
        SizeWestEast = 4,
        SizeNorthSouth = 5,
        Hand = 6,
        Custom = 7
    }
}
