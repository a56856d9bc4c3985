/*
 * Float parameter with no bounds. Its value is written with ToFileString and read with
 * AsFileFloat, where unreadable text gives 0, and ToString returns that same file form.
 */
using Dental.Utils;
using System;

namespace Dental.VisLib.Articulator
{
    public class ArticulatorSingleValueParameter : ArticulatorValueParameter<float>
    {
        public ArticulatorSingleValueParameter(string name, float value, EArticulatorParameterCategory category,
            string unit, int order = Int32.MaxValue) :
            base(name, value, category, unit, order)
        { }

        public override string ToString() => ConvertToString(Value);

        protected override string ConvertToString(float v) => v.ToFileString();
        protected override float ConvertFromString(string v) => v.AsFileFloat() ?? default;
    }
}
