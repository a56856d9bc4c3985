namespace Dental.CAD.Views.LibEd;

public sealed partial class TeethSelectionSideControl
{
}
