/*
 * Represents one selectable choice with an integer value, ready to save once ShortName is
 * non-empty and shown through DisplayNameMUL.
 */
using System;

using Newtonsoft.Json;




namespace Dental.Utils.WorkTypes.Json
{



    public class Option : ConfigObject<int>
    {

        public Option() { }

        public Option(Option source) : base(source) { }

        [JsonIgnore]
        public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

        public override string ToString() => DisplayNameMUL;

    }
}
