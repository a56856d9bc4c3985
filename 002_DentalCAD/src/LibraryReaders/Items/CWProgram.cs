/*
 * Identifies the program by its library folder name, or empty without one.
 */
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD.LibraryReaders.Items
{
    public class CWProgram : LibraryItem
    {
        public override string GlobalID => LibraryFolder?.Name ?? string.Empty;
    }
}
