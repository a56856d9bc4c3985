/*
 * Builds TranslatorFromCaml instances either from an element or from raw XML text. Text is parsed,
 * required to have a single Conditions root, and that element is passed to the analyzer factory,
 * which unwraps it to its child's analyzer.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class TranslatorFromCamlFactory
    {
        private readonly IAnalyzerFactory _analyzerFactory;

        public TranslatorFromCamlFactory(IAnalyzerFactory analyzerFactory)
        {
            _analyzerFactory = analyzerFactory;
        }

        public TranslatorFromCaml Create(XElement input)
        {
            // Null input gives a translator with a null analyzer instead of throwing.
            return new TranslatorFromCaml(
                input == null ? null : _analyzerFactory.Create(input));
        }

        public TranslatorFromCaml Create(string input)
        {
            XElement el = createForTag(input, "Conditions");
            return new TranslatorFromCaml(
                el == null ? null : _analyzerFactory.Create(el));
        }

        private XElement createForTag(string input, string tag)
        {
            XElement el = null;
            if (String.IsNullOrWhiteSpace(input))
            {
                throw new ArgumentNullException("Input string is null or empty. In order to get expression from string it should be non-empty");
            }
            if (String.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException("Tag name is empty");
            }
            try
            {
                XDocument xmlDoc = XDocument.Parse(input);

                // Any other root name, e.g. <And>…</And>, is rejected.
                if (xmlDoc.Elements().Count() != 1 || xmlDoc.Elements().First().Name != "Conditions")
                {
                    // This exception is not an XmlException, so it passes through the catch below
                    // unchanged.
                    throw new XmlNotWellFormedException();
                }
                // XDocument.Descendants includes the root element, so with tag Conditions the root
                // itself is returned.
                el = xmlDoc.Descendants().FirstOrDefault(x => x.Name == tag);
            }
            catch (System.Xml.XmlException)
            {
                // Malformed text therefore surfaces as the same exception as a wrong root.
                throw new XmlNotWellFormedException();
            }
            return el;
        }
    }
}
