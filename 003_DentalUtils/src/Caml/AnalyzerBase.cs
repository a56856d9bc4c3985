/*
 * Base for analyzers that each wrap one CAML XML element together with the factory used to build
 * analyzers for nested tags; validity here only requires a non-null element.
 */
using System.Xml.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Dental.Utils.Caml
{
    public abstract class AnalyzerBase : IAnalyzer
    {
        protected XElement _el;
        protected IAnalyzerFactory _analyzerFactory;

        public abstract IOperation GetOperation();

        public AnalyzerBase(XElement el, IAnalyzerFactory analyzerFactory)
        {
            _el = el;
            _analyzerFactory = analyzerFactory;
        }

        public virtual bool IsValid()
        {
            return _el != null;
        }
    }
}
