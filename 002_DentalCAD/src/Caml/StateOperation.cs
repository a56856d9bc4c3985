/*
 * Leaf operation that takes the text content of a State element as an attribute name. It evaluates
 * to the state machine's test of that attribute.
 */
using Dental.CAD.Manager;
using Dental.Utils.Caml;
using Dental.VisLib.Core;
using System;
using System.Xml.Linq;

namespace Dental.CAD.Caml
{
	public class StateOperation : OperationBase
	{
		private readonly string _name;

		public StateOperation(XElement el)
		{
			if (el is null) throw new ArgumentNullException(nameof(el));
			string? name = el.Value;
			// An empty element is rejected here, so ToResult always has a name to test.
			if (string.IsNullOrEmpty(name))
				throw new CamlAnalysisException($"No reference specified for 'State'.");

			_name = name;
		}

		public override bool ToResult() => StateMachine.Instance.TestAttribute(_name);
	}
}
