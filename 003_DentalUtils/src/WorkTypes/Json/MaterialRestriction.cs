/*
 * Names a material restriction as a string-valued configuration object with a list of allowed
 * material Guids. A copy made by the constructor or by CopyTo gets the same list instance, not a
 * new one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class MaterialRestriction : ConfigObject<string>
    {
        private List<Guid> _allowedMaterials = new();


        public MaterialRestriction(){}
        public MaterialRestriction(MaterialRestriction source) : base(source)
        {
            Value = source.Value;
            AllowedMaterials = source.AllowedMaterials;
        }

        /// <summary>
        /// With NullValueHandling.Ignore, a null list is left out of written JSON. A null in the
        /// input keeps the existing list.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> AllowedMaterials
        {
            get => _allowedMaterials;
            set => Set(ref _allowedMaterials, value, nameof(AllowedMaterials));
        }

        public override string ToString() => DisplayNameMUL;

        public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);
            if (destination is not MaterialRestriction material) return;
            material.AllowedMaterials = AllowedMaterials;
        }
        public override void Reset()
        {
            base.Reset();
            // A fresh list is assigned instead of clearing the current one, so a copy sharing the
            // list is not emptied too.
            AllowedMaterials = new List<Guid>();
        }
    }
   

}
