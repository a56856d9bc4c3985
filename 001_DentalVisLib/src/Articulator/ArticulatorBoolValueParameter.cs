/*
 * Boolean articulator parameter that hides "collapse" switches from the UI and, for names starting
 * with "@", loads optional on and off captions from string resources.
 */
using Dental.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace Dental.VisLib.Articulator
{
	public class ArticulatorBoolValueParameter : ArticulatorValueParameter<bool>
	{
		public string OnLabel { get; }
		public string OffLabel { get; }
		/// <summary>
		/// For a "collapse..." bool, the name of the parameter it hides; null for any other bool.
		/// </summary>
		public string CollapseParameter { get; }

		public ArticulatorBoolValueParameter(string name, bool value, EArticulatorParameterCategory category, int order = int.MaxValue)
			: base(name, value, category, string.Empty, order)
		{
			// The prefix test ignores case but Replace does not, so "collapseGrid" yields the
			// CollapseParameter "Grid".
			ExposeToUI = !name.ToLowerInvariant().StartsWith("collapse");
			if (!ExposeToUI)
				CollapseParameter = name.Replace("collapse", "");
			if (name.StartsWith("@"))
			{
				// For "@Lock" the keys are "Lock_On" and "Lock_Off"; a missing key leaves its
				// label null.
				string nameF = name.Substring(1);
				string on = nameF + "_On";
				string off = nameF + "_Off";

				if (Resources.HasString(on))
					OnLabel = Resources.GetString(on);

				if (Resources.HasString(off))
					OffLabel = Resources.GetString(off);
			}
		}

		protected override bool ConvertFromString(string v)
		{
			// Text that does not convert gives false.
			return Conversions.AsBool(v).GetValueOrDefault();
		}
	}
}
