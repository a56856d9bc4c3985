/*
 * Plain float parameter with no range limits. Its text form, used for saving and for ToString,
 * comes from the file float conversion, and stored text that fails to parse reads back as 0.
 */
namespace Dental.Utils.Parameters
{
    public class SingleValueParameter : ValueParameter<float>
    {
        #region Public Constructors

        public SingleValueParameter(string name, float value) : base(name, value) { }

        #endregion Public Constructors

        #region Public Methods

        public override string ToString()
        {
            return ConvertToString(Value);
        }

        #endregion Public Methods

        #region Protected Methods
        //(astract)
        protected override string ConvertToString(float v)
        {
            return Conversions.ToFileString(v);
        }

        protected override float ConvertFromString(string v) => Conversions.AsFileFloat(v) ?? 0;

        #endregion Protected Methods
    }
}
