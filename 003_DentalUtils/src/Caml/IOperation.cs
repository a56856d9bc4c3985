/*
 * A node of a boolean expression tree, evaluated by calling ToResult.
 */
namespace Dental.Utils.Caml
{
    public interface IOperation
    {
        bool ToResult();
    }
}
