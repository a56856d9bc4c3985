/*
 * XElement subclass named "default" when built without arguments, or by the given string
 * otherwise.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace System.Xml.Linq
{
    public class FakeXElement : XElement
    {
        public FakeXElement()
            : base(XName.Get("default"))
        {
        }
        public FakeXElement(string s)
            : base(XName.Get(s))
        {

        }
    }
}
