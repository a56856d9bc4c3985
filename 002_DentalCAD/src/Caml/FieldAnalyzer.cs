/*
 * Analyzer for a Field element. It is valid only when the base checks pass and the element is
 * named Field, and it yields a FieldOperation.
 */
using Dental.Utils.Caml;
using System.Xml.Linq;

namespace Dental.CAD.Caml
{
	internal class FieldAnalyzer:AnalyzerBase
	{
		public FieldAnalyzer(XElement el, IAnalyzerFactory analyzerFactory)
			: base(el, analyzerFactory)
		{
		}

		public override bool IsValid() => base.IsValid() && _el.Name == "Field";
		public override IOperation GetOperation()
		{
			return new FieldOperation(_el);
		}
	}
}
