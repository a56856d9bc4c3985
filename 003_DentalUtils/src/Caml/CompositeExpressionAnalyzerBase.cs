/*
 * Shared logic for binary CAML tags. Validation recurses: each child's name is checked and the
 * factory builds that child's analyzer to run its own IsValid, so the whole subtree is checked.
 * getOperation then asks the factory for each child's operation and hands the pair to a
 * constructor supplied by the subclass.
 */
using System;
using System.Linq;

namespace Dental.Utils.Caml
{
    public abstract class CompositeExpressionAnalyzerBase : AnalyzerBase
    {
        protected CompositeExpressionAnalyzerBase(System.Xml.Linq.XElement el, IAnalyzerFactory analyzerFactory) : base(el, analyzerFactory) { }


        #region IAnalyzer

        public override bool IsValid()
        {
            if (!base.IsValid())
            {
                return false;
            }
            // Any attribute, even an unknown one, makes the element invalid.
            if (_el.Attributes().Count() > 0)
            {
                return false;
            }
            if (_el.Elements().Count() != 2)
            {
                return false;
            }
            if (!hasValidSubElement(_el.Elements().First()))
            {
                return false;
            }
            if (!hasValidSubElement(_el.Elements().Skip(1).First()))
            {
                return false;
            }
            return true;
        }

        protected bool hasValidSubElement(System.Xml.Linq.XElement subElement)
        {
            var tagName = subElement.Name;

            // State passes this name check, but the base factory has no State case, so Create
            // throws CamlAnalysisException unless a derived factory adds one.
            if (tagName != "And" && tagName != "Or" && tagName != "Not" && tagName != "Field" && tagName != "State")
            {
                return false;
            }

            return _analyzerFactory.Create(subElement).IsValid();
        }

        protected IOperation createOperation(System.Xml.Linq.XElement subElement)
        {
            return _analyzerFactory.Create(subElement).GetOperation();
        }


        /// <summary>
        /// Example: &lt;And&gt;&lt;Field/&gt;&lt;Or&gt;…&lt;/Or&gt;&lt;/And&gt; yields
        /// constructor(FieldOperation, OrElseOperation), with children taken in document order as
        /// left and right.
        /// </summary>
        protected IOperation getOperation<T>(Func<IOperation, IOperation, T> constructor) where T : IOperation
        {
            if (!IsValid())
            {
                throw new CamlAnalysisException(String.Format("Can't create {0} from the following xml: {1}", typeof(T).Name, _el));
            }
            var firstOperation = createOperation(_el.Elements().First());
            var secondOperation = createOperation(_el.Elements().Skip(1).First());
            return constructor(firstOperation, secondOperation);
        }
        #endregion
    }
}
