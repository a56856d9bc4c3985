/*
 * Maps a CAML XML element to the analyzer for its tag. A Conditions wrapper is unwrapped to its
 * single child, and And, Or, Not and Field get their own analyzers. Every analyzer receives this
 * factory, so nested tags are resolved by the same, possibly overridden, mapping as they are
 * validated or turned into operations.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class AnalyzerFromCamlFactoryBase : IAnalyzerFactory
    {
        public IAnalyzer Create(XElement el)
        {
            if (el == null)
            {
                throw new ArgumentNullException("el");
            }
            /*
             * Conditions tag is used to store conditions for other nodes (And, Or, Not, Field, State)
             */
            if (el.Name == "Conditions")
            {
                // The Conditions element never gets an analyzer of its own; its only child is
                // analyzed in its place.
                return getAnalyzerForConditions(el);
            }

            var analyzer = getAnalyzer(el);
            if (analyzer == null)
            {
                throw new CamlAnalysisException(String.Format("Tag '{0}' is not supported", el.Name));
            }
            return analyzer;

        }


        private IAnalyzer getAnalyzerForConditions(XElement el)
        {
            // Both an empty wrapper and one with several children throw, e.g.
            // <Conditions><And/><Or/></Conditions>.
            if (el.Elements().Count() != 1)
            {
                throw new CamlAnalysisException("Conditions tag should contain only 1 child element");
            }
            var subElement = el.Elements().First();
            // This goes straight to getAnalyzer, so a Conditions nested directly inside Conditions
            // maps to null and throws.
            var analyzer = getAnalyzer(subElement);
            if (analyzer == null)
            {
                throw new CamlAnalysisException(String.Format("Conditions tag contain element which can't be translated: \n{0}", subElement));
            }
            return analyzer;
        }

        /// <summary>
        /// Virtual so a derived factory can support more tags; a null result makes both callers
        /// throw CamlAnalysisException.
        /// </summary>
        protected virtual IAnalyzer getAnalyzer(XElement el)
        {
            switch (el.Name.ToString())
            {
                case "And":
                    return new AndAlsoAnalyzer(el, this);
                case "Or":
                    return new OrElseAnalyzer(el, this);
                case "Not":
                    return new NotAnalyzer(el, this);
                case "Field":
                    return new FieldAnalyzer(el, this);
                default:
                    return null;
            }
        }
    }
}
