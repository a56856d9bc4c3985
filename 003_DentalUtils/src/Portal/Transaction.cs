/*
 * Holds one transaction record as a set of UI property objects, all of them serialized with
 * Newtonsoft.Json; the class has no logic beyond creating every property in its constructor.
 */
using Dental.Utils.Portal;
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    public class Transaction : PropertyChangedBase
    {
        /// <summary>
        /// Every property is get-only and assigned here, so each one exists before any code or
        /// serializer touches it.
        /// </summary>
        public Transaction()
        {
            ID = new UIPropertyS<Guid>(UID(nameof(ID)));
            // The group, confirmer and requester each have an ID and a separate name property; the
            // names are stored values, not looked up from the IDs here.
            GroupID = new UIPropertyN<Guid>(UID(nameof(GroupID)));
            GroupName = new UIPropertyC<string>(UID(nameof(GroupName)), null, false);
            ConfirmedByID = new UIPropertyN<Guid>(UID(nameof(ConfirmedByID)));
            ConfirmedBy = new UIPropertyC<string>(UID(nameof(ConfirmedBy)), null, false);
            RequestedByID = new UIPropertyN<Guid>(UID(nameof(RequestedByID)));
            RequestedBy = new UIPropertyC<string>(UID(nameof(RequestedBy)), null, false);
            Amount = new UIPropertyS<int>(UID(nameof(Amount)));
            Type = new UIPropertyS<ETransactionType>(UID(nameof(Type)));
            CreatedUTC = new UIPropertyS<DateTime>(UID(nameof(CreatedUTC)));
        }

        [JsonProperty]
        public UIPropertyS<Guid> ID { get; }
        [JsonProperty]
        public UIPropertyN<Guid> GroupID { get; }
        [JsonProperty]
        public UIPropertyC<string> GroupName { get; }
        [JsonProperty]
        public UIPropertyN<Guid> ConfirmedByID { get; }
        [JsonProperty]
        public UIPropertyC<string> ConfirmedBy { get; }
        [JsonProperty]
        public UIPropertyN<Guid> RequestedByID { get; }
        [JsonProperty]
        public UIPropertyC<string> RequestedBy { get; }
        [JsonProperty]
        public UIPropertyS<int> Amount { get; }
        [JsonProperty]
        public UIPropertyS<ETransactionType> Type { get; }
        [JsonProperty]
        public UIPropertyS<DateTime> CreatedUTC { get; }
    }
}
