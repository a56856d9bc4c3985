/*
 * JSON shapes that link a field definition to a work type with a typed default value. The
 * subclasses fix the default's type for boolean, text choice, numeric option, numeric and profile
 * fields. Ids stay Guid.Empty until they are assigned.
 */
#region Using Directives

using Newtonsoft.Json;
using System;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// T is the type of the default; nullable choices let a default be absent.
    /// </summary>
    public class WorkTypeField<T>
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.Empty;

        [JsonProperty]
        public Guid WorkTypeId { get; set; } = Guid.Empty;

        [JsonProperty]
        public Guid FieldId { get; set; } = Guid.Empty;

        public WorkTypeField() { }

        [JsonProperty]
        public T DefaultValue { get; set; }
    }

    public class BooleanWorkTypeField : WorkTypeField<bool?>
    {
        public BooleanWorkTypeField() { }
    }

    public class TextWorkTypeField : WorkTypeField<Choice>
    {
        public TextWorkTypeField() { }
    }

    public class NumericEnumerativeWorkTypeField : WorkTypeField<Option>
    {
        public NumericEnumerativeWorkTypeField() { }
    }

    /// <summary>
    /// Min, max and step are serialized as given; nothing here checks that they are consistent or
    /// that DefaultValue lies in range.
    /// </summary>
    public class NumericWorkTypeField : WorkTypeField<double?>
    {
        public NumericWorkTypeField() { }

        [JsonProperty]
        public double? MinValue { get; set; }

        [JsonProperty]
        public double? MaxValue { get; set; }

        [JsonProperty]
        public double? StepSize { get; set; }
    }

    public class ProfileWorkTypeField : WorkTypeField<MaterialPropertyValuesCategory>
    {
        public ProfileWorkTypeField() { }
    }
}
