/*
 * Maps lower-case status keys to EDentalProjectStatus values through a dictionary filled once by
 * the static constructor, and hands out DentalProjectStatus objects that each describe one
 * mapping. The private constructor means instances come only from GetAllStatus, GetByKey and
 * GetByEnum, each building fresh objects on every call. DisplayName is always the enum member's
 * name, while Name keeps the key.
 */
namespace Dental.Utils.Core;

public class DentalProjectStatus
{
    static DentalProjectStatus()
    {
        _statusMappings = new();
        _statusMappings.Add("created", EDentalProjectStatus.Created);
        _statusMappings.Add("specified", EDentalProjectStatus.Specified);
        _statusMappings.Add("scanned", EDentalProjectStatus.Scanned);
        _statusMappings.Add("constructed", EDentalProjectStatus.Constructed);
        _statusMappings.Add("awarded", EDentalProjectStatus.Awarded);
        _statusMappings.Add("revision", EDentalProjectStatus.Revision);
        _statusMappings.Add("reconfirm", EDentalProjectStatus.Reconfirm);
        _statusMappings.Add("hold", EDentalProjectStatus.Hold);
        _statusMappings.Add("approved", EDentalProjectStatus.Approved);
        _statusMappings.Add("inprogress", EDentalProjectStatus.InProgress);
        _statusMappings.Add("inproduction", EDentalProjectStatus.InProduction);
        _statusMappings.Add("intransit", EDentalProjectStatus.InTransit);
        _statusMappings.Add("qualitiycontrol", EDentalProjectStatus.QualityControl);
        _statusMappings.Add("readyfordispatch", EDentalProjectStatus.ReadyForDispatch);
        _statusMappings.Add("shipping", EDentalProjectStatus.Shipping);
        _statusMappings.Add("completed", EDentalProjectStatus.Completed);
        _statusMappings.Add("canceled", EDentalProjectStatus.Canceled);
    }

    private static Dictionary<string, EDentalProjectStatus> _statusMappings;

    /// <summary>
    /// Creates one new object per key on each call, so callers get independent copies.
    /// </summary>
    public static List<DentalProjectStatus> GetAllStatus()
    {
        var allStatus = new List<DentalProjectStatus>();
        foreach (var key in _statusMappings.Keys)
        {
            var status = new DentalProjectStatus();
            status.Name = key;
            status.DisplayName = _statusMappings[key].ToString();
            status.Status = _statusMappings[key];
            allStatus.Add(status);
        }

        return allStatus;
    }

    /// <summary>
    /// Keys match exactly and case-sensitively, so "created" is found but "Created" returns null.
    /// </summary>
    public static DentalProjectStatus? GetByKey(string key)
    {
        if (!_statusMappings.ContainsKey(key))
        {
            return null;
        }

        return new DentalProjectStatus()
        {
            Name = key, DisplayName = _statusMappings[key].ToString(), Status = _statusMappings[key]
        };
    }

    /// <summary>
    /// Builds the full list and returns the first entry with that value, or null if no key maps to
    /// it.
    /// </summary>
    public static DentalProjectStatus? GetByEnum(EDentalProjectStatus status)
    {
        return GetAllStatus().FirstOrDefault(x => x.Status == status);
    }

    private DentalProjectStatus()
    {
    }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public EDentalProjectStatus Status { get; set; }
}
