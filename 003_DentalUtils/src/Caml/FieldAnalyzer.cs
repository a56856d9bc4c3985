/*
 * Analyzer for a Field tag: it is valid when the element exists and is named Field, and its
 * operation is a FieldOperation built from the whole element.
 */
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    class FieldAnalyzer : AnalyzerBase
    {

        public FieldAnalyzer(XElement el, IAnalyzerFactory analyzerFactory):base(el,analyzerFactory)
        {
        }

        public override bool IsValid()
        {
            return base.IsValid() && _el.Name == "Field";
        }

        public override IOperation GetOperation()
        {
            return new FieldOperation(_el);
        }
    }
}
