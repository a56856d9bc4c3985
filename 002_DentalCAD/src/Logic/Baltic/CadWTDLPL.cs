/*
 * Configures the base work-type library loader for CAD work types and, after each update, extends
 * the result with materials from the printing work-type library. The overrides give the base class
 * its library, short-name filter, merge flag, library and package names, and no subtype.
 * AfterUpdate then reads the printing singleton's Item and adds generated choices to this
 * instance's Item. The class is reached through a lazily built singleton.
 */
using Dental.Utils.Library.WorkTypes;

namespace Dental.CAD.Logic.Baltic
{

    using Dental.Utils.Core;
    using System.Linq;
    using Dental.Utils.WorkTypes.Json;
    using Dental.Utils.Managing;

    [Singleton]
    public class CadWTDLPL:BaseWTDLPL
    {
        /// <summary>
        /// Supplies the CAD work-type library held by the current LibraryLoader.
        /// </summary>
        protected override WorkTypeLibrary GetLibrary()
        {
            return Dental.Utils.Library.LibraryLoader.Current.CADWorkTypeLibrary;
        }
        
        protected override string GetShortNameFilter()
        {
            return "Mill3DPrint";
        }

        
        /// <summary>
        /// Returning true turns on the base class's item merging.
        /// </summary>
        protected override bool MergeItems()
        {
            return true;
        }

        protected override string GetLibraryName()
        {
            return "CADWorktypes";
        }
        protected override string GetPackageName()
        {
            return "Dental.Libraries.CADWorktypes";
        }

        /// <summary>
        /// Null means the base class is given no subtype name.
        /// </summary>
        protected override string? GetSubTypeName()
        {
            return null;
        }

        /// <summary>
        /// Runs the base update first so Item holds the refreshed configuration before materials
        /// are appended to it; PrintingWTDLPL's Item is used as it currently stands.
        /// </summary>
        protected override void AfterUpdate()
        {
            base.AfterUpdate();
            AugmentWithPrintingMaterials(PrSt.PrintingWTDLPL.Instance.Item, Item);
        }

        /// <summary>
        /// Does nothing if either configuration is null. For each of the three prosthetic text
        /// fields that exists, it appends one Choice per printing material not yet present; any
        /// field that is absent is left alone.
        /// </summary>
        public static void AugmentWithPrintingMaterials(Configuration printingLib, Configuration cadLib)
        {
            if (printingLib == null)
                return;

            if (cadLib == null)
                return;
            // Sorted once by OrderNr, then DisplayNameMUL, and shared by all three fields, so
            // appended choices follow that order.
            var sourceMaterials = printingLib.Materials.OrderBy(m => m.OrderNr).ThenBy(x => x.DisplayNameMUL).ToList();

            // materials for prosthetic teeth
            var hooksTeeth = cadLib.Fields.TextFields.FirstOrDefault(f => string.Equals(f.ShortName, "MaterialProstheticTooth", System.StringComparison.OrdinalIgnoreCase));
            // The field's ShortName is matched ignoring case; if no field matches, no tooth
            // choices are added.
            if (hooksTeeth != null)
            {
                // Skips materials whose ShortName, or the ShortName generated for them, already
                // matches a choice, ignoring case, so a rerun finds the generated choices and
                // does not append them again.
                var listTeeth = sourceMaterials.Where(m => hooksTeeth.Choices.All(x => !string.Equals(m.ShortName, x.ShortName, System.StringComparison.OrdinalIgnoreCase) && !string.Equals(string.Format("3DPrint_Tooth_Color_{0}_TEETH_AD", m.DisplayName), x.ShortName, System.StringComparison.OrdinalIgnoreCase))).Select(m =>
                {
                    // The ShortName is derived from the material's DisplayName, e.g. DisplayName
                    // "A2" gives 3DPrint_Tooth_Color_A2_TEETH_AD; the other properties come from
                    // the material.
                    var result = new Choice() {                     
                        DisplayName = m.DisplayName,
                        DisplayNameJson = m.DisplayNameJson,
                        Id = m.Id,
                        ShortName = string.Format("3DPrint_Tooth_Color_{0}_TEETH_AD", m.DisplayName),
                        Translations = m.Translations,
                        Value = m.Value,
                    };

                    return result;
                }).ToList();

                // The ToList above runs the filter before AddRange, since the filter enumerates
                // Choices and adding to a List while enumerating it throws.
                hooksTeeth.Choices.AddRange(listTeeth);
            }

            // materials for gingiva
            var hooksGingiva = cadLib.Fields.TextFields.FirstOrDefault(f => string.Equals(f.ShortName, "MaterialProstheticGingiva", System.StringComparison.OrdinalIgnoreCase));
            if (hooksGingiva != null)
            {
                // Same rule as for the tooth choices, using the Base_Color/PINK_AD name pattern.
                var listGingiva = sourceMaterials.Where(m => hooksGingiva.Choices.All(x => !string.Equals(m.ShortName, x.ShortName, System.StringComparison.OrdinalIgnoreCase) && !string.Equals(string.Format("3DPrint_Base_Color_{0}_PINK_AD", m.DisplayName), x.ShortName, System.StringComparison.OrdinalIgnoreCase))).Select(m =>
                {
                    var result = new Choice() {
                        DisplayName = m.DisplayName,
                        DisplayNameJson = m.DisplayNameJson,
                        Id = m.Id,
                        ShortName = string.Format("3DPrint_Base_Color_{0}_PINK_AD", m.DisplayName),
                        Translations = m.Translations,
                        Value = m.Value,
                    };

                    return result;
                }).ToList();

                hooksGingiva.Choices.AddRange(listGingiva);
            }

            // materials for monoblock
            var hooksMonoblock = cadLib.Fields.TextFields.FirstOrDefault(f => string.Equals(f.ShortName, "MaterialProstheticMonoblock", System.StringComparison.OrdinalIgnoreCase));
            if (hooksMonoblock != null)
            {
                // Same again for the monoblock field, using the Monoblock_Color/MONO_AD pattern.
                var listMonoblock = sourceMaterials.Where(m => hooksMonoblock.Choices.All(x => !string.Equals(m.ShortName, x.ShortName, System.StringComparison.OrdinalIgnoreCase) && !string.Equals(string.Format("3DPrint_Monoblock_Color_{0}_MONO_AD", m.DisplayName), x.ShortName, System.StringComparison.OrdinalIgnoreCase))).Select(m =>
                {
                    var result = new Choice() {
                        DisplayName = m.DisplayName,
                        DisplayNameJson = m.DisplayNameJson,
                        Id = m.Id,
                        ShortName = string.Format("3DPrint_Monoblock_Color_{0}_MONO_AD", m.DisplayName),
                        Translations = m.Translations,
                        Value = m.Value,
                    };

                    return result;
                }).ToList();

                hooksMonoblock.Choices.AddRange(listMonoblock);
            }
        }

        /// <summary>
        /// The nested class's static constructor runs on first access of Instance, so the runtime's
        /// type initialization creates the singleton lazily and only once.
        /// </summary>
        public static CadWTDLPL Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly CadWTDLPL SingletonInstance;

            static Nested() => SingletonInstance = new CadWTDLPL();
        }
    }
}
