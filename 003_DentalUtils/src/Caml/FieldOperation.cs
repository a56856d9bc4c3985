/*
 * Leaf operation that names a condition by its XML element's text. The constructor rejects a null
 * element or an empty reference. Evaluation yields true unless DataManager reports exactly false.
 */
using System;
using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    public class FieldOperation : OperationBase
    {
        private readonly string _name;

        public FieldOperation(XElement el)
        {
            if (el == null) throw new ArgumentNullException("el");

            string name = el.Value;

            if (string.IsNullOrEmpty(name))
                throw new CamlAnalysisException("No reference specified for 'Field'."); ;

            _name = name;
        }

        public override bool ToResult()
        {
            return !(DataManager.Instance.GetConditionValue(_name) == false);
        }
    }
}
