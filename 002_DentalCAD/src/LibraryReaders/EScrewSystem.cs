/*
 * Three screw systems, numbered from zero in the order declared.
 */
namespace Dental.CAD.LibraryReaders
{
    public enum EScrewSystem
    {
        TSV,
        Certain,
        ExternalHex
    }
}
