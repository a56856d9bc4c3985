/*
 * Analyzer for an And tag that builds an AndAlsoOperation from its two child operations.
 */
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class AndAlsoAnalyzer : CompositeExpressionAnalyzerBase
    {
        #region constructors

        public AndAlsoAnalyzer(XElement el, IAnalyzerFactory analyzerFactory)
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

            if (_el.Name != "And")
            {
                return false;
            }

            return true;
        }
        public override IOperation GetOperation()
        {
            // getOperation validates first, so an invalid element throws instead of yielding an
            // operation.
            return getOperation<AndAlsoOperation>((firstOperation, secondOperation) => new AndAlsoOperation(firstOperation, secondOperation));
        }
        #endregion
    }
}
