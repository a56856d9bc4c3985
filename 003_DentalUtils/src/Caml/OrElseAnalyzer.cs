/*
 * Analyzer for an Or tag that builds an OrElseOperation from its two child operations.
 */
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class OrElseAnalyzer : CompositeExpressionAnalyzerBase
    {
        #region constructors

        public OrElseAnalyzer(XElement el, IAnalyzerFactory analyzerFactory)
            : base(el, analyzerFactory)
        {
        }

        #endregion

        #region IAnalyzer

        /// <summary>
        /// Adds the tag-name check to the composite checks: no attributes and exactly two valid
        /// children.
        /// </summary>
        public override bool IsValid()
        {
            if (!base.IsValid())
            {
                return false;
            }

            if (_el.Name != "Or")
            {
                return false;
            }

            return true;
        }

        public override IOperation GetOperation()
        {
            // getOperation validates first, so an invalid element throws instead of yielding an
            // operation.
            return getOperation<OrElseOperation>((firstOperation, secondOperation) => new OrElseOperation(firstOperation, secondOperation));
        }
        #endregion
    }
}
