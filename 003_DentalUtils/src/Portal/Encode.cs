/*
 * Holds one record of tooth-related values, including size, codes, component, article number and a
 * platform-switched flag, as observable properties that the constructor creates, each identified
 * by UID of its own name. Every property is serialized, and IsDeleted reports the current value of
 * Deleted.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    public class Encode: PropertyChangedBase, IDifferential
    {
        public Encode()
        {
            ID = new(UID(nameof(ID)), null);
            Deleted = new(UID(nameof(Deleted)), null);
            // ToothNr and AbutmentCode are int here but byte in EncodeConversion, so a value
            // copied across must lie within 0 to 255.
            ToothNr = new(UID(nameof(ToothNr)), null);
            Height = new(UID(nameof(Height)), null);
            Diameter = new(UID(nameof(Diameter)), null);
            AbutmentCode = new(UID(nameof(AbutmentCode)), null);
			ComponentName = new(UID(nameof(ComponentName)));
			ArticleNumber = new(UID(nameof(ArticleNumber)));
            PlatformSwitched = new(UID(nameof(PlatformSwitched)), null);
		}

        [JsonProperty]
        public UIPropertyS<Guid> ID { get; }

        [JsonProperty]
        public UIPropertyS<int> ToothNr { get; }

        [JsonProperty]
        public UIPropertyS<int> Height { get; }

        [JsonProperty]
        public UIPropertyS<int> Diameter { get; }

        [JsonProperty]
        public UIPropertyS<int> AbutmentCode { get; }

        [JsonProperty]
        public UIPropertyC<string> ComponentName { get; }

        [JsonProperty]
        public UIPropertyC<string> ArticleNumber { get; }

        [JsonProperty]
        public UIPropertyS<bool> PlatformSwitched { get; }

        public bool IsDeleted() => Deleted.Value;

        [JsonProperty]
        public UIPropertyS<bool> Deleted { get; }
    }
}
