/*
 * Serializable apply-type configuration object whose EnumType is written to JSON as the enum name.
 * It also provides a fixed, lazily built list of three instances: Tooth, SingleJaw and BothJaws.
 * Each instance has a hard-coded Id, a ShortName equal to its enum name and an English display
 * name, while ToString shows DisplayNameMUL.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

#endregion Using Directives

namespace Dental.Utils.WorkTypes.Json
{
    public class ApplyType : ConfigObject<string>
    {
        private EApplyType _enumType;
        /// <summary>
        /// Shared by all callers and filled on the first GetApplyTypes call.
        /// </summary>
        private static List<ApplyType> _applyTypes;

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public EApplyType EnumType
        {
            get => _enumType;
            set => Set(ref _enumType, value);
        }

        public override string ToString()
        {
            return DisplayNameMUL;
        }

        /// <summary>
        /// Every call returns the same list instance, so a change made by one caller is seen by all
        /// of them.
        /// </summary>
        public static List<ApplyType> GetApplyTypes()
        {
            if (_applyTypes == null)
            {
                _applyTypes = new List<ApplyType>();

                // Fixed Guids keep these identities the same across runs, so stored references by
                // Id keep matching.
                var tooth = new ApplyType() { Id = Guid.Parse("{8A783FCD-A52D-4CB8-80C2-A161D61704AB}"), EnumType = EApplyType.Tooth };
                tooth.ShortName = tooth.EnumType.ToString();
                tooth.DisplayName = "Tooth";

                var singleJaw = new ApplyType() { Id = Guid.Parse("{22D53B27-6745-4BA0-BF2A-E84D2B475E61}"), EnumType = EApplyType.SingleJaw };
                singleJaw.ShortName = singleJaw.EnumType.ToString();
                singleJaw.DisplayName = "Single Jaw";

                var bothJaws = new ApplyType() { Id = Guid.Parse("{77B329FE-4EFD-4D19-962B-851FC5F4896D}"), EnumType = EApplyType.BothJaws };
                bothJaws.ShortName = bothJaws.EnumType.ToString();
                bothJaws.DisplayName = "Both Jaws";

                _applyTypes.Add(tooth);
                _applyTypes.Add(singleJaw);
                _applyTypes.Add(bothJaws);
            }

            return _applyTypes;
        }
    }
}
