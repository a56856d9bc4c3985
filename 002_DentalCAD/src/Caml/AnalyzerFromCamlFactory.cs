/*
 * Extends the base analyzer factory so that XML elements named Field or State get this program's
 * own analyzers. Every other element name falls back to the base factory's choice.
 */
using Dental.Utils.Caml;
using System.Xml.Linq;

namespace Dental.CAD.Caml
{
	public class AnalyzerFromCamlFactory : AnalyzerFromCamlFactoryBase
	{
		protected override IAnalyzer? getAnalyzer(XElement el)
		{
			switch (el.Name.ToString())
			{
				case "Field":
					return new FieldAnalyzer(el, this);
				case "State":
					return new StateAnalyzer(el, this);
				default:
					return base.getAnalyzer(el);
			}
		}
	}
}
