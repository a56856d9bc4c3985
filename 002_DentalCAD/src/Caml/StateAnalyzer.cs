/*
 * Analyzer for a State element. It is valid only when the base checks pass and the element is
 * named State, and it yields a StateOperation.
 */
using Dental.Utils.Caml;
using System.Xml.Linq;

namespace Dental.CAD.Caml
{
	public class StateAnalyzer : AnalyzerBase
	{
		public StateAnalyzer(XElement el, IAnalyzerFactory analyzerFactory)
			: base(el, analyzerFactory)
		{
		}

		public override bool IsValid() => base.IsValid() && _el.Name == "State";
		public override IOperation GetOperation() => new StateOperation(_el);
	}
}
