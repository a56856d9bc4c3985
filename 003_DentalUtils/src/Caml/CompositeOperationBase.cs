/*
 * Base for two-operand operations. It stores the left and right operands in protected fields,
 * which subclasses such as OrElseOperation combine in ToResult.
 */
namespace Dental.Utils.Caml
{
    public abstract class CompositeOperationBase : OperationBase
    {
        protected IOperation leftOperation;
        protected IOperation rightOperation;

        protected CompositeOperationBase(IOperation leftOperation, IOperation rightOperation)
        {
            this.leftOperation = leftOperation;
            this.rightOperation = rightOperation;
        }
    }
}
