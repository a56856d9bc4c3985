/*
 * Combines two operations with C#'s short-circuit AND, so the right operation's ToResult runs only
 * when the left one returns true.
 */
namespace Dental.Utils.Caml
{
    public class AndAlsoOperation : CompositeOperationBase
    {
        public AndAlsoOperation(IOperation leftOperation, IOperation rightOperation)
            : base(leftOperation, rightOperation)
        {
        }

        #region IOperation

        public override bool ToResult()
        {
            return leftOperation.ToResult() && rightOperation.ToResult();
        }

        #endregion
    }
}
