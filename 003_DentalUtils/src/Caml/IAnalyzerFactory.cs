/*
 * Builds an analyzer from an XML element.
 */
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public interface IAnalyzerFactory
    {
        IAnalyzer Create(XElement el);
    }
}
