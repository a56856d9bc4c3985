/*
 * Override types for XML work types, with Global as the default zero value.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public enum EOverrideType
    {
        Global,
        WorkType,
        Material,
        Default,
        Application
    }
}
