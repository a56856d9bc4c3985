using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.Windows.ApplicationModel.Resources;

namespace Dental.CAD.Manager
{
    /// <summary>
    /// Each flag is recomputed through AutoCompute whenever the actual licence or the app mode
    /// changes. The lambdas ignore their arguments and read both values again inside CheckFeature.
    /// </summary>
    public static class FeatureManager
    {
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

        private enum EFeature
        {
            BreadcrumbNavigation,
            BackNavigation,
            History,
            Export
        }

        /// <summary>
        /// Implant and Educational licences take the full rules, the trial and freemium licences
        /// take the demo rules, and None or any unlisted licence enables every feature.
        /// </summary>
        private static bool CheckFeature(EFeature feature)
        {
            EAppMode mode = Resources.AppModeProperty.Value;

            switch (Resources.AppLicenseProperty.Value.ActualLicense.Value)
            {
                case ELicense.Implant:
                case ELicense.Educational:
                    return LicenseValidFeatures(feature, mode);
                case ELicense.Freemium:
                case ELicense.Trial:
                case ELicense.TrialBuyNow:
                    return LicenseDemoFeatures(feature, mode);
                case ELicense.Undefined:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Export is never restricted here. Every mode and feature pair not matched below falls
        /// through to true.
        /// </summary>
        private static bool LicenseValidFeatures(EFeature feature, EAppMode mode)
        {
            switch (mode)
            {
                case EAppMode.Model3DEditor:
                case EAppMode.CrownBridgeDesign:
                case EAppMode.EngineEditor:
                case EAppMode.Teeth3DViewer:
                case EAppMode.ScanAlign:
                case EAppMode.Model3DConversion:
                case EAppMode.JawSimulation:
                case EAppMode.SimulationEditor:
                case EAppMode.PlateBuilder:
                case EAppMode.PlateDesigner:
                case EAppMode.DrillHoleEditor:
                case EAppMode.CraniofacialDefectRepair:
                case EAppMode.CollisionDetection:
                case EAppMode.AlignmentEditor:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            return true;
                    }
                    break;
                // PlateEditor hides navigation and history even with a full licence, but it still
                // allows export.
                case EAppMode.PlateEditor:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            return false;
                    }
                    break;
                case EAppMode.NULL:
                case EAppMode.Model2DEditor:
                case EAppMode.ImplantPlanningDesign:
                case EAppMode.JawRotationDesign:
                case EAppMode.Scan2DViewer:
                case EAppMode.Scan3DViewer:
                case EAppMode.FunctionalMotion:
                case EAppMode.Denture:
                default:
                    return true;
            }

            return true;
        }

        /// <summary>
        /// This mirrors LicenseValidFeatures, but each mode group decides whether to hide the
        /// feature, allow it, or leave it to the brand. Any pair not matched falls through to true.
        /// </summary>
        private static bool LicenseDemoFeatures(EFeature feature, EAppMode mode)
        {
            switch (mode)
            {
                case EAppMode.Model3DEditor:
                case EAppMode.EngineEditor:
                case EAppMode.Teeth3DViewer:
                    // The brand key is built from the enum name, so renaming a mode also renames
                    // the key. For example, Teeth3DViewer reads "EnableTeeth3DViewerDemoMode".
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            // Navigation and history depend on that brand flag, while export stays
                            // disabled in these demo modes whatever the flag says.
                            return BrandConfig.GetBrandConfigBooleanValue($"Enable{mode.ToString()}DemoMode");
                        case EFeature.Export:
                            return false;
                    }

                    break;
                // These modes hide navigation, history and export for demo licences.
                case EAppMode.PlateEditor:
                case EAppMode.Model3DConversion:
                case EAppMode.SimulationEditor:
                case EAppMode.PlateDesigner:
                case EAppMode.AlignmentEditor:
                case EAppMode.CollisionDetection:
                case EAppMode.FunctionalMotion:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                        case EFeature.Export:
                            return false;
                    }

                    break;
                // CrownBridgeDesign keeps all four features enabled under a demo licence.
                case EAppMode.CrownBridgeDesign:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                        case EFeature.Export:
                            return true;
                    }
                    break;
                case EAppMode.ScanAlign:
                case EAppMode.CraniofacialDefectRepair:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                            // This uses the same per-brand switch as the first demo group, with a
                            // key such as "EnableScanAlignDemoMode".
                            return BrandConfig.GetBrandConfigBooleanValue($"Enable{mode.ToString()}DemoMode");
                        case EFeature.Export:
                            return false;
                    }
                    break;
                // JawSimulation, PlateBuilder and DrillHoleEditor also keep all four features
                // enabled under a demo licence.
                case EAppMode.JawSimulation:
                case EAppMode.PlateBuilder:
                case EAppMode.DrillHoleEditor:
                    switch (feature)
                    {
                        case EFeature.BreadcrumbNavigation:
                        case EFeature.BackNavigation:
                        case EFeature.History:
                        case EFeature.Export:
                            return true;
                    }
                    break;
                // FunctionalMotion is absent from this list because it is already handled in the
                // restricted group above.
                case EAppMode.NULL:
                case EAppMode.Model2DEditor:
                case EAppMode.ImplantPlanningDesign:
                case EAppMode.JawRotationDesign:
                case EAppMode.Scan2DViewer:
                case EAppMode.Scan3DViewer:
                case EAppMode.Denture:
                default:
                    return true;
            }

            return true;
        }
    }
}
