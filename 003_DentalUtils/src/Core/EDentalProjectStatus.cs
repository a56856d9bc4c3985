/*
 * Project statuses numbered from zero in declared order, so the default is Created. Inserting a
 * member renumbers all later ones.
 */
namespace Dental.Utils.Core
{
    public enum EDentalProjectStatus
    {
        Created,
        Specified,
        Scanned,
        Constructed,
        Awarded,
        Revision,
        Reconfirm,
        Hold,
        Approved,
        InProgress,
        InProduction,
        InTransit,
        QualityControl,
        ReadyForDispatch,
        Shipping,
        Completed,
        Canceled,
    }
}
