/*
 * Filter choices for viewing overrides, with Global as the default value.
 */
namespace Dental.Utils.WorkTypes.Json
{
    public enum EOverrideFilter
    {
        Global,
        WorkType,
        All,
        Printer,
        _OnlyOverride,
        Hidden
    }
}
