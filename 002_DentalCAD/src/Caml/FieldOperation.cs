/*
 * Leaf operation that takes the text content of a Field element as a name. It evaluates to the
 * condition value the data manager holds under that name.
 */
using Dental.CAD.Manager;
using Dental.Utils.Caml;
using System;
using System.Xml.Linq;

namespace Dental.CAD.Caml
{
	public class FieldOperation : OperationBase
	{
		private readonly string _name;

		public FieldOperation(XElement el)
		{
			if (el is null) throw new ArgumentNullException(nameof(el));
			string? name = el.Value;
			// An empty element is rejected here, so ToResult always has a name to look up.
			if (string.IsNullOrEmpty(name))
				throw new CamlAnalysisException($"No reference specified for 'Field'.");

			_name = name;
		}

		public override bool ToResult() => Dental.CAD.Manager.DataManager.Instance.GetConditionValue(_name);
	}
}
