/*
 * Finds which work types in the current configuration use a given material or field. Each method
 * calls Configuration.GetCurrent, walks every work type from GetWorkTypes, and adds the work type
 * when a link record in the matching collection pairs its Id with the item's Id. Each method
 * returns a list in GetWorkTypes order, empty if there are no links. A work type appears at most
 * once, however many link records match it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Json
{
    public static class Usages
    {
        /// <summary>
        /// Looks for links in WorkTypeMaterials, the material-to-work-type link collection.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageMaterial(Material material)
        {
            List<WorkType> usages = new List<WorkType>();
            // Reads the current configuration on every call, so results follow whatever
            // configuration is current at that moment.
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                // The non-short-circuit & evaluates both comparisons but gives the same result as
                // &&.
                if (cfg.WorkTypeMaterials.Any(x => (x.MaterialId == material.Id & x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }
        /// <summary>
        /// Looks for links in NumericEnumerativeWorkTypeFields.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageNumericEnumerativeField(NumericEnumerativeField numericEnumerativeField)
        {
            List<WorkType> usages = new List<WorkType>();
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                if (cfg.NumericEnumerativeWorkTypeFields.Any(x => (x.FieldId == numericEnumerativeField.Id && x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }
        /// <summary>
        /// Looks for links in BooleanWorkTypeFields.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageBooleanField(BooleanField booleanField)
        {
            List<WorkType> usages = new List<WorkType>();
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                if (cfg.BooleanWorkTypeFields.Any(x => (x.FieldId == booleanField.Id && x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }
        /// <summary>
        /// Looks for links in TextWorkTypeFields.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageTextField(TextField textField)
        {
            List<WorkType> usages = new List<WorkType>();
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                if (cfg.TextWorkTypeFields.Any(x => (x.FieldId == textField.Id && x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }
        /// <summary>
        /// Looks for links in NumericWorkTypeFields.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageNumericField(NumericField numericField)
        {
            List<WorkType> usages = new List<WorkType>();
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                if (cfg.NumericWorkTypeFields.Any(x => (x.FieldId == numericField.Id && x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }
        /// <summary>
        /// Looks for links in ProfileWorkTypeFields.
        /// </summary>
        public static IEnumerable<WorkType> GetUsageProfileField(ProfileField profileField)
        {
            List<WorkType> usages = new List<WorkType>();
            Configuration cfg = Configuration.GetCurrent();
            foreach (WorkType worktype in cfg.GetWorkTypes())
            {

                if (cfg.ProfileWorkTypeFields.Any(x => (x.FieldId == profileField.Id && x.WorkTypeId == worktype.Id)))
                {
                    usages.Add(worktype);
                }
            }
            return usages;
        }


    }


}
