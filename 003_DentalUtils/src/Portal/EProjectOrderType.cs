/*
 * Kinds of project order, with Production as zero and therefore the default value.
 */
namespace Dental.Utils.Portal
{
    public enum EProjectOrderType
    {
        Production = 0,
        DesignProduction = 1,
        AddonOnlyOrder = 2,
        BulkUpload = 3,
    }
}
