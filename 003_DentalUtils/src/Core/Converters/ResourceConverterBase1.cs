/*
 * Looks up a localized string whose key is the bound value, or the parameter when the value is
 * null. The key is tried as given, then with the app mode and an underscore in front. In
 * translation mode the key is put before the text as "key-text". A key with no resource is logged
 * and still passed to Resources.GetString.
 */
using Dental.Utils.BrandManagement;

namespace Dental.Utils.Core.Converters
{
    public class ResourceConverterBase1 : OneWayConverter<string, string>
    {
        public override string SetImpl(string value, object parameter)
        {
            var mode = Resources.AppModeProperty.Value + "_";
            // Translation mode needs both the brand flag and the settings flag to be set.
            var trMode = BrandConfig.Instance.TranslationModeEnabledProperty.Value && SettingsStoreBase.TranslationModeActiveProperty.Value;

            //first try 'pure'
            var pure = value ?? parameter as string;
            pure = pure ?? string.Empty;
            var res = pure;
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
            res = mode + pure;
            if (Resources.HasString(res))
            {
                if (trMode)
                {
                    return res + "-" + Resources.GetString(res);
                }
                return Resources.GetString(res);
            }
            // A blank key that matched nothing gives an empty string. It gives null only when the
            // value is blank but not null and the parameter is "StrictNull"; a null value would
            // make "StrictNull" itself the key.
            if (string.IsNullOrWhiteSpace(pure))
            {
                return string.Equals(parameter as string, "StrictNull", System.StringComparison.OrdinalIgnoreCase) ? null : string.Empty;
            }
            if (!Resources.HasString(pure))
            {
                RunningLog.Instance.WriteLine("{0} *** Missing string '{1}', please, correct the situation.", nameof(ResourceConverterBase1), pure);
            }
            if (trMode)
            {
                return pure + "-" + Resources.GetString(pure);
            }
            return Resources.GetString(pure);
        }
    }
}
