/*
 * Articulator settings that carry a category, a sort order, a localized unit label and a UI
 * visibility flag on top of the generic value parameter. The Vector3 variant stores its value as
 * comma-separated invariant-culture floats and reads it back from that form.
 */
using System;
using System.Text;
using System.Numerics;
using Dental.Utils.Parameters;
using Dental.Utils;

namespace Dental.VisLib.Articulator
{
    public class ArticulatorValueParameter<T> : ValueParameter<T>, IArticulatorValueParameter
    {
        private readonly EArticulatorParameterCategory _category;
        private readonly int _order;
        protected bool ExposeToUI;

        /// <summary>
        /// When no order is given it defaults to int.MaxValue, the largest order value possible.
        /// </summary>
        public ArticulatorValueParameter(string name, T value, EArticulatorParameterCategory category, string unit, int order = int.MaxValue) :
            base(name, value)
        {
            _category = category;
            _order = order;
            // The unit text becomes a resource key with a fixed prefix, for example "mm" gives
            // "Unit_MM", so the lookup ignores the letter case of the unit.
            Unit = Resources.GetString($"Unit_{unit.ToUpperInvariant()}");
        }
        public EArticulatorParameterCategory Category => _category;
        public int Order => _order;
        public bool ExposedToUI() => ExposeToUI;
        public void Hide() => ExposeToUI = false;
    }
    class ArticulatorVector3ValueParameter : ArticulatorValueParameter<Vector3>
    {
        public ArticulatorVector3ValueParameter(string name, Vector3 value, EArticulatorParameterCategory category, int order = int.MaxValue) : base(name, value, category, string.Empty, order) { }
        /// <summary>
        /// Invariant formatting keeps '.' as the decimal point, so the comma is only a separator;
        /// for example (1.5, 0, -2) becomes "1.5,0,-2".
        /// </summary>
        protected override string ConvertToString(Vector3 v) => FormattableString.Invariant($"{v.X},{v.Y},{v.Z}");
        protected override Vector3 ConvertFromString(string v)
        {
            var floats = v.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty parts are dropped first, so "1,,2,3" reads as (1,2,3); fewer than three parts
            // gives zero; parts after the third are ignored and an unparsable part becomes 0.
            if (floats.Length < 3) return Vector3.Zero;
            return new Vector3(floats[0].AsFloat() ?? default, floats[1].AsFloat() ?? default, floats[2].AsFloat() ?? default);
        }
    }
}
