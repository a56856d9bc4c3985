/*
 * Timestamp age buckets. Undefined is -1, so the default is None, not Undefined.
 */
namespace Dental.Utils.Core
{
    public enum EDentalProjectTimeStampStatus
    {
        Undefined = -1,
        None = 0,
        Today = 1,
        ThisWeek = 2,
        LastWeek = 3,
        Older = 4,
        Archived = 5,
        Deleted = 6,
    }
}
