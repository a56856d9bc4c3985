/*
 * Encodings numbered from zero, so default(UnicodeEncoding) is Utf8.
 */
namespace Dental.Utils
{
    public enum UnicodeEncoding
    {
        Utf8,
        Utf16LE,
        Utf16BE
    }
}
