/*
 * How a work type applies: to one tooth, one jaw, or both jaws.
 */
namespace Dental.Utils.WorkTypes.Json
{
    public enum EApplyType
    {
        Tooth,
        SingleJaw,
        BothJaws
    }
}
