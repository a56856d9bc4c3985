/*
 * Abstract root implementing IOperation; each concrete operation overrides ToResult.
 */
namespace Dental.Utils.Caml
{
    public abstract class OperationBase : IOperation
    {
        public abstract bool ToResult();
    }
}
