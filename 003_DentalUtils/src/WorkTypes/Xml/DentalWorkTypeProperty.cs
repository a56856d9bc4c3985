namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalWorkTypeProperty : DentalFieldBase
    {
        public object DefaultValue { get; set; }

        public DentalWorkTypeProperty(string shortName, object value)
        {
            // Set before OriginalDefaultValue exists, so the check finds a mismatch and
            // HasOverrides is true.
            HasOverrides = true;
            DefaultValue = value;
            ShortName = shortName;
        }

        protected override bool IsSetToOriginalDefault()
        {
            if (OriginalDefaultValue == null)
                return false;

            // DefaultValue must not be null here or this throws.
            if (DefaultValue.ToString() != OriginalDefaultValue.ToString())
                return false;

            return true;
        }
    }
}
