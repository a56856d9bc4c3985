/*
 * Logical OR with short-circuit: the right operand is evaluated only when the left one returns
 * false.
 */
namespace Dental.Utils.Caml
{
    public class OrElseOperation : CompositeOperationBase
    {
        public OrElseOperation(IOperation leftOperation, IOperation rightOperation)
            : base(leftOperation, rightOperation)
        {
        }

        public override bool ToResult()
        {
            return leftOperation.ToResult() || rightOperation.ToResult();
        }
    }
}
