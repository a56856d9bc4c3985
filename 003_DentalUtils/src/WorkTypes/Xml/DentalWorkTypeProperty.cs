/*
 * Holds a named work-type property value of any type and compares it with its original default by
 * string form.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalWorkTypeProperty : DentalFieldBase
    {
        public object DefaultValue { get; set; }

        public DentalWorkTypeProperty(string shortName, object value)
        {
            // OriginalDefaultValue is still null at this point, so the setter keeps true, and
            // every new instance starts flagged as overridden.
            HasOverrides = true;
            DefaultValue = value;
            ShortName = shortName;
        }

        protected override bool IsSetToOriginalDefault()
        {
            if (OriginalDefaultValue == null)
                return false;

            // A null DefaultValue differs from a non-null original default.
            if (DefaultValue == null || DefaultValue.ToString() != OriginalDefaultValue.ToString())
                return false;

            return true;
        }
    }
}
