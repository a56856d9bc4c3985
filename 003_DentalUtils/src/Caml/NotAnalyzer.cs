/*
 * Analyzer for a Not tag that wraps its child's operation in a NotOperation.
 */
using System.Linq;
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class NotAnalyzer : AnalyzerBase
    {
        #region constructors

        public NotAnalyzer(XElement el, IAnalyzerFactory analyzerFactory)
            : base(el, analyzerFactory)
        {
        }

        #endregion

        #region IAnalyzer

        public override bool IsValid()
        {
            if (!base.IsValid())
            {
                return false;
            }

            if (_el.Name != "Not")
            {
                return false;
            }

            return true;
        }

        public override IOperation GetOperation()
        {
            // Only the first child is used and any others are ignored; with no child element,
            // First throws InvalidOperationException, since IsValid does not inspect children.
            var subElement = _el.Elements().First();
            return new NotOperation(_analyzerFactory.Create(subElement).GetOperation());
        }

        #endregion
    }
}
