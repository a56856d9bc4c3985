/*
 * Evaluates a condition written as an XML element to a boolean. One instance is built on the first
 * call, wiring this program's analyzer factory into a translator factory, and is reused
 * afterwards. Each call makes a new translator for the given element and returns its result.
 */
using System.Xml.Linq;
using Dental.Utils.Caml;
namespace Dental.CAD.Caml
{
	public class CamlConditions
	{
		private static CamlConditions? _instance;
		private readonly TranslatorFromCamlFactory _translatorFactory;

		private CamlConditions(TranslatorFromCamlFactory translatorFactory)
		{
			_translatorFactory = translatorFactory;
		}

		private bool ToResult(XElement input)
		{
			TranslatorFromCaml translatorFromCaml = _translatorFactory.Create(input);
			return translatorFromCaml.ToResult();
		}

		public static bool Evaluate(XElement input)
		{
			// A null element means there is no condition, so the result is true.
			if (input is null) return true;

			if (_instance is null)
			{
				AnalyzerFromCamlFactory analyzerFactory = new ();
				TranslatorFromCamlFactory translatorFactory = new (analyzerFactory);
				_instance = new CamlConditions(translatorFactory);
			}

			return _instance.ToResult(input);
		}
	}
}
