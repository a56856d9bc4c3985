/*
 * XML apply types, each tagged through ApplyTypeInfo with a name key string.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public enum ApplyType
    {
        [ApplyTypeInfo(NameKey = "single_tooth")]
        Tooth,
        [ApplyTypeInfo(NameKey = "single_jaw")]
        SingleJaw, 
        [ApplyTypeInfo(NameKey = "both_jaws")]
        BothJaws
    }
}
