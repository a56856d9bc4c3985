/*
 * Reports whether parsed input is valid and supplies its operation tree.
 */
namespace Dental.Utils.Caml
{
    public interface IAnalyzer
    {
        bool IsValid();

        IOperation GetOperation();
    }
}
