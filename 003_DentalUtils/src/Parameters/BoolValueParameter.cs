/*
 * Boolean parameter whose on and off display labels come from string resources. A name starting
 * with '@' loses that character and serves as a key prefix, so "@dUseMask" looks up "dUseMask_On"
 * and "dUseMask_Off", with shared default labels used for any missing key. Stored text that does
 * not convert to a bool restores as false.
 */
namespace Dental.Utils.Parameters
{
    public class BoolValueParameter : ValueParameter<bool>
    {
        #region Public Constructors

        public BoolValueParameter(string name, bool value) : base(name, value)
        {
            // Without the '@' prefix neither label is assigned, so both stay null.
            if (name.StartsWith("@"))
            {
                string key = name.Substring(1);
                string OnKey = key + "_On";
                string OffKey = key + "_Off";

                if (Resources.HasString(OnKey))
                {
                    OnLabel = Resources.GetString(OnKey);
                }
                else
                {
                    OnLabel = Resources.GetString("BoolParameter_DefaultLabel_On");
                }

                if (Resources.HasString(OffKey))
                {
                    OffLabel = Resources.GetString(OffKey);
                }
                else
                {
                    OffLabel = Resources.GetString("BoolParameter_DefaultLabel_Off");
                }
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public string OnLabel { get; }

        public string OffLabel { get; }

        #endregion Public Properties

        #region Protected Methods

        protected override bool ConvertFromString(string v)
        {
            return Conversions.AsBool(v) ?? false;
        }

        #endregion Protected Methods
    }
}
