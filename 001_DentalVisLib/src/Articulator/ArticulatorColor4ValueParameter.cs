/*
 * Colour parameter stored as four invariant-culture floats in R,G,B,A order and read back by
 * splitting the text on commas.
 */
using Dental.Utils;
using System;
using System.Collections.Generic;
using Vortice.Mathematics;

namespace Dental.VisLib.Articulator
{
	public class ArticulatorColor4ValueParameter : ArticulatorValueParameter<Color4>
	{
		public ArticulatorColor4ValueParameter(string name, Color4 value, EArticulatorParameterCategory category, int order = int.MaxValue)
			: base(name, value, category, string.Empty, order)
		{ }

		protected override string ConvertToString(Color4 v)
		{
			return FormattableString.Invariant($"{v.R},{v.G},{v.B},{v.A}");
		}

		protected override Color4 ConvertFromString(string v)
		{
			// Empty parts are dropped, so "1,,0,0,1" still yields four components. Any other count
			// gives red, and an unparsable component becomes 0.
			var comps = v.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (comps.Length != 4)
				return Colors.Red;

			return new Color4(
				Conversions.AsFloat(comps[0]).GetValueOrDefault(),
				Conversions.AsFloat(comps[1]).GetValueOrDefault(),
				Conversions.AsFloat(comps[2]).GetValueOrDefault(),
				Conversions.AsFloat(comps[3]).GetValueOrDefault());
		}
	}
}
