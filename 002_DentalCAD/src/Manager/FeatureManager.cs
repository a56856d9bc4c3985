/*
 * Exposes four boolean feature flags whose values come from the current application licence and
 * application mode. Each flag is an automatically computed property over the licence and mode
 * properties. Its lambda ignores the arguments it receives and calls CheckFeature, which reads
 * both values again from Resources. CheckFeature picks a rule set by licence, and the two rule
 * helpers then decide by mode and feature.
 */
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.Windows.ApplicationModel.Resources;

namespace Dental.CAD.Manager
{
    public static class FeatureManager
    {
        /// <summary>
        /// All four flags follow this pattern; only the EFeature value passed to CheckFeature
        /// differs.
        /// </summary>
        public static readonly Property<bool> BreadcrumbNavigationFeature = new
            (
            AutoCompute.Get
                (
                Resources.AppLicenseProperty.Value.ActualLicense,
                Resources.AppModeProperty,
                (license, mode) => CheckFeature(EFeature.BreadcrumbNavigation)
                )
            );

        public static readonly Property<bool> BackNavigationFeature = new
            (
            AutoCompute.Get
                (
                Resources.AppLicenseProperty.Value.ActualLicense,
                Resources.AppModeProperty,
                (license, mode) => CheckFeature(EFeature.BackNavigation)
                )
            );

        public static readonly Property<bool> HistoryFeature = new
            (
            AutoCompute.Get
                (
                Resources.AppLicenseProperty.Value.ActualLicense,
                Resources.AppModeProperty,
                (license, mode) => CheckFeature(EFeature.History)
                )
            );

        public static readonly Property<bool> ExportFeature = new
            (
            AutoCompute.Get
                (
                Resources.AppLicenseProperty.Value.ActualLicense,
                Resources.AppModeProperty,
                (license, mode) => CheckFeature(EFeature.Export)
                )
            );

        /// <summary>
        /// A member added here without a case in the helpers returns true in every mode and under
        /// every licence, because each inner switch breaks out to the final return true.
        /// </summary>
        private enum EFeature
        {
            BreadcrumbNavigation,
            BackNavigation,
            History,
            Export
        }

        /// <summary>
        /// Valid and grace-period licences take the full rules, the demo and trial licences take
        /// the demo rules, and Undefined or any unlisted licence enables every feature.
        /// </summary>
        private static bool CheckFeature(EFeature feature)
        {
            // The mode is read once into a local and passed down, so a single check uses one mode
            // value throughout.
            EAppMode mode = Resources.AppModeProperty.Value;

            switch (Resources.AppLicenseProperty.Value.ActualLicense.Value)
            {
                case ELicense.Valid:
                case ELicense.GracePeriod:
                    // Under a valid or grace-period licence no combination returns false; for
                    // example, Export in CAD matches no inner case, breaks, and reaches the final
                    // return true.
                    return LicenseValidFeatures(feature, mode);
                case ELicense.Demo:
                case ELicense.Trial:
                    return LicenseDemoFeatures(feature, mode);
                case ELicense.Undefined:
                default:
                    return true;
            }
        }

        private static bool LicenseValidFeatures(EFeature feature, EAppMode mode)
        {
            switch (mode)
            {
                case EAppMode.EDT:
                case EAppMode.CAD:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            return true;
                    }
                    break;
                case EAppMode.NULL:
                case EAppMode.FCT:
                case EAppMode.BDS:
                default:
                    return true;
            }

            // Reached by CAD or EDT with Export, or with any feature not listed in the inner
            // switch.
            return true;
        }

        private static bool LicenseDemoFeatures(EFeature feature, EAppMode mode)
        {
            switch (mode)
            {
                case EAppMode.EDT:
                case EAppMode.CAD:
                    // The brand key is built from the enum name, so renaming a mode also renames
                    // the key. For example, CAD reads "EnableCADDemoMode".
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            // For example, EDT with History returns the brand value for
                            // "EnableEDTDemoMode", so the three navigation features share one
                            // brand setting per mode.
                            return BrandConfig.GetBrandConfigBooleanValue($"Enable{mode.ToString()}DemoMode");
                        // Export is always off for CAD and EDT under a demo or trial licence,
                        // whatever the brand settings say.
                        case EFeature.Export:
                            return false;
                    }

                    break;
                // Under a demo or trial licence, FCT turns off all four features.
                case EAppMode.FCT:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                        case EFeature.Export:
                            return false;
                    }

                    break;
                // FCT is absent from this list because it is already handled in the restricted
                // group above.
                case EAppMode.NULL:
                case EAppMode.BDS:
                default:
                    return true;
            }

            // Reached only when the feature matches none of the inner cases for CAD, EDT or FCT,
            // which none of the four named members does.
            return true;
        }
    }
}
