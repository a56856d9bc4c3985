/*
 * Portal enums for app category and packaging type, transfer queue item kinds, delivery methods,
 * ERP sync targets and license types.
 */
namespace Dental.Utils.Portal
{
    public enum EAppCategory
    {
        Undefined = -1,
        Manager = 0,
        CAD = 1,
        CAM = 2,
        Scanner = 3,
        ModelCreator = 4,
    }

    public enum EAppType
    {
        nonUWP = 0,
        UWP = 1,
        Service = 2,
        AddOn = 3,
    }

    public enum EDataTransferQueueItemType
    {
        Unknown = 0,
        Project = 1,
        Worktype = 2,
        Feedback = 3,
        OrderUpload = 4,
        OrderDownload = 5,
        VarianceAnalysisUpload = 6,
    }

    public enum EDeliveryMethod
    {
        Undefined = -1,
        Standard = 0,
        Express = 1,
        Pickup = 2,
    }

    /// <summary>
    /// Count is 4, the number of members declared before it.
    /// </summary>
    public enum EErpSyncType
    {
        None = 0,
        ZeyOs = 1,
        Ombis = 2,
        Csv = 3,
        Count = 4,
    }

    /// <summary>
    /// Its numbering differs from the separate ELicense enum: here Demo is 1 but Trial is 2 and
    /// PayPerUse is 5.
    /// </summary>
    public enum ELicenseType
    {
        Undefined = -1,
        None = 0,
        Demo = 1,
        Trial = 2,
        Full = 3,
        Lifetime = 4,
        PayPerUse = 5,
    }
}
