/*
 * Distinguishes XML from JSON, with XML as the default zero value.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public enum EFileType
    {
        XML, JSON
    }
}
