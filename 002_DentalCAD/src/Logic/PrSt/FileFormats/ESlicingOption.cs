/*
 * Lists the slicing choices, with Undefined as the zero default value.
 */
namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public enum ESlicingOption
    {
        Undefined,
        None,
        Internal,
        External
    }
}
