/*
 * JSON shapes for a field attached to a work type and material pairing, each carrying a typed
 * default value. They mirror the work type field variants: boolean, text choice, numeric option,
 * numeric with range and profile. WorkTypeMaterialId ties a field to its pairing record, and the
 * Guid ids stay empty until assigned.
 */
#region Using Directives

using Newtonsoft.Json;
using System;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// T is the type of the default; the nullable bool and double variants allow no default.
    /// </summary>
    public class WorkTypeMaterialField<T>
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.Empty;

        [JsonProperty]
        public Guid FieldId { get; set; } = Guid.Empty;

        public WorkTypeMaterialField() { }

        [JsonProperty]
        public T DefaultValue { get; set; }

        /// <summary>
        /// Unlike the other members, this property has no [JsonProperty] attribute.
        /// </summary>
        public Guid WorkTypeMaterialId { get; set; }
    }

    public class BooleanWorkTypeMaterialField : WorkTypeMaterialField<bool?>
    {
        public BooleanWorkTypeMaterialField() { }
    }

    public class TextWorkTypeMaterialField : WorkTypeMaterialField<Choice>
    {
        public TextWorkTypeMaterialField() { }
    }

    public class NumericEnumerativeWorkTypeMaterialField : WorkTypeMaterialField<Option>
    {
        public NumericEnumerativeWorkTypeMaterialField() { }
    }

    public class NumericWorkTypeMaterialField : WorkTypeMaterialField<double?>
    {
        public NumericWorkTypeMaterialField() { }

        [JsonProperty]
        public double? MinValue { get; set; }

        [JsonProperty]
        public double? MaxValue { get; set; }

        [JsonProperty]
        public double? StepSize { get; set; }
    }

    public class ProfileWorkTypeMaterialField : WorkTypeMaterialField<MaterialPropertyValuesCategory>
    {
        public ProfileWorkTypeMaterialField() { }
    }
}
