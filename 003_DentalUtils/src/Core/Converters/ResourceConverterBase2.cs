/*
 * Looks up a localized string by combining the bound value's text, the app mode and the parameter
 * into candidate keys. The first key that Resources has wins. In translation mode the text is
 * returned as "key-text". When none matches, a blank parameter gives an empty string, and
 * otherwise the parameter alone is logged if missing and passed to Resources.GetString.
 */
using Dental.Utils.BrandManagement;

namespace Dental.Utils.Core.Converters
{
    public class ResourceConverterBase2 : OneWayConverter<object, string>
    {
        public override string SetImpl(object value, object parameter)
        {
            // A null value leaves just "_", so the first key becomes "_" followed by the
            // parameter.
            var valuePart = (value?.ToString()) + "_";
            var mode = Resources.AppModeProperty.Value + "_";
            var trMode = BrandConfig.Instance.TranslationModeEnabledProperty.Value && SettingsStoreBase.TranslationModeActiveProperty.Value;

            var pure = parameter as string;
            pure = pure ?? string.Empty;

            // With value Active, parameter Status and mode M, the keys tried are "Active_Status",
            // "M_Status", "Active_M_Status" and finally "Status".
            var res = valuePart + pure;
            if (Resources.HasString(res))
            {
                if (trMode)
                {
                    return res + "-" + Resources.GetString(res);
                }
                return Resources.GetString(res);
            }
            res = mode + pure;
            if (Resources.HasString(res))
            {
                if (trMode)
                {
                    return res + "-" + Resources.GetString(res);
                }
                return Resources.GetString(res);
            }
            res = valuePart + mode + pure;
            if (Resources.HasString(res))
            {
                if (trMode)
                {
                    return res + "-" + Resources.GetString(res);
                }
                return Resources.GetString(res);
            }
            if (string.IsNullOrWhiteSpace(pure))
            {
                return string.Equals(parameter as string, "StrictNull", System.StringComparison.OrdinalIgnoreCase) ? null : string.Empty;
            }
            if (!Resources.HasString(pure))
            {
                RunningLog.Instance.WriteLine("{0} *** Missing string '{1}', please, correct the situation.", nameof(ResourceConverterBase2), pure);
            }
            if (trMode)
            {
                return pure + "-" + Resources.GetString(pure);
            }
            return Resources.GetString(pure);
        }
    }
}
