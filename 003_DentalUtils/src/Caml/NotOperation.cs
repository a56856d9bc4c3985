/*
 * Negates one child operation. The child is evaluated on every ToResult call, and a null child
 * throws there.
 */
using Dental.Utils;

namespace Dental.Utils.Caml
{
    public class NotOperation : OperationBase
    {
        private IOperation _childOperation;

        public NotOperation(IOperation childOperation)
        {
            _childOperation = childOperation;
        }

        public override bool ToResult()
        {
            return !_childOperation.ToResult();
        }
    }
}
