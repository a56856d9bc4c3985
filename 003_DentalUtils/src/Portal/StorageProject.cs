/*
 * Models one stored project as a set of UI property objects created in the constructor. Most are
 * serialized with Newtonsoft.Json, while the local time, status name, "OrUnknown" names and size
 * in MB are derived through UIAutoCompute and left out of JSON. A static Empty instance holds
 * fixed default values. Equality and hashing rest on ProjectID alone, and field copying into a
 * Project also synchronizes the sharing list.
 */
using CommunityToolkit.WinUI;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using System;
using Microsoft.UI.Xaml.Data;
using Newtonsoft.Json;


namespace Dental.Utils.Portal
{
    public class StorageProject : PropertyChangedBase, IDifferential
    {
        /// <summary>
        /// Placeholder built once by the static constructor; because Equals compares only
        /// ProjectID, any StorageProject whose ID is Guid.Empty compares equal to it.
        /// </summary>
        public static StorageProject Empty;

        /// <summary>
        /// Runs on first use of the type and queries OrderFlowDataService.Instance, so that service
        /// must be able to answer by then; an exception here surfaces as a
        /// TypeInitializationException.
        /// </summary>
        static StorageProject()
        {
            Empty = new StorageProject();
            Empty.ProjectID.Set(Guid.Empty, false, true, true);
            Empty.OrderID.Set(Guid.Empty, false, true, true);
            Empty.ProjectName.Set(string.Empty, false, true, true);
            Empty.OrderType.Set(EProjectOrderType.Production, false, true, true);
            Empty.OrderStateID.Set(OrderFlowDataService.Instance.GetOrderStep(EProjectOrderType.Production, "None", null).ID, false, true, true);
            Empty.OrderStatusDisplayName.Set(string.Empty, false, true, true);
            Empty.SizeInKB.Set(0, false, true, true);
            Empty.CreatedUTC.Set(DateTime.UtcNow, false, true, true);
            Empty.ModifiedUTC.Set(DateTime.UtcNow, false, true, true);
            Empty.CreatedBy.Set(string.Empty, false, true, true);
            Empty.ModifiedBy.Set(string.Empty, false, true, true);
            Empty.Deleted.Set(false, false, true, true);
            Empty.FilePending.Set(false, false, true, true);
            Empty.FileRevision.Set(0, false, true, true);
        }

        /// <summary>
        /// Get-only, so the collection instance stays the same for the object's life; CopyFieldsTo
        /// syncs its contents into a Project instead of swapping instances.
        /// </summary>
        [JsonProperty]
        public CompatibleObservableCollection<ProjectSharing> SharingInformation { get; } = new CompatibleObservableCollection<ProjectSharing>();

        /// <summary>
        /// Derived properties are created after their sources because UIAutoCompute.Get receives
        /// the source object itself; moving CreatedLocal above CreatedUTC, for example, would hand
        /// it a null source.
        /// </summary>
        public StorageProject()
        {
            ProjectID = new UIPropertyS<Guid>(UID(nameof(ProjectID)));
            ProjectName = new UIPropertyC<string>(UID(nameof(ProjectName)), null, false);
            OrderID = new UIPropertyN<Guid>(UID(nameof(OrderID)));
            OrderStateID = new UIPropertyN<Guid>(UID(nameof(OrderStateID)));
            OrderType = new UIPropertyN<EProjectOrderType>(UID(nameof(OrderType)));
            SizeInKB = new UIPropertyS<int>(UID(nameof(SizeInKB)));
            CreatedUTC = new UIPropertyS<DateTime>(UID(nameof(CreatedUTC)));
            ModifiedUTC = new UIPropertyS<DateTime>(UID(nameof(ModifiedUTC)));
            CreatedLocal = new UIPropertyS<DateTime>(UID(nameof(CreatedLocal)), UIAutoCompute.Get(CreatedUTC, a => a.ToLocalTime()));
            // Yields an empty string while OrderStateID has no value, otherwise the DisplayName of
            // the step that OrderFlowDataService returns for that ID.
            OrderStatusDisplayName = new UIPropertyC<string>(UID(nameof(OrderStatusDisplayName)),
                UIAutoCompute.Get(OrderStateID, a => a.HasValue ? OrderFlowDataService.Instance.GetOrderStep(a).DisplayName.Value : ""), false);
            CreatedBy = new UIPropertyC<string>(UID(nameof(CreatedBy)), null, false);
            ModifiedBy = new UIPropertyC<string>(UID(nameof(ModifiedBy)), null, false);
            Deleted = new UIPropertyS<bool>(UID(nameof(Deleted)));
            FilePending = new UIPropertyS<bool>(UID(nameof(FilePending)));
            FileRevision = new UIPropertyS<int>(UID(nameof(FileRevision)));
            CheckedOutBy = new UIPropertyC<string>(UID(nameof(CheckedOutBy)), null, false);
            // A null, empty or whitespace creator name becomes the "Unknown" resource string, or
            // "(Unknown)" as the default; ModifiedByOrUnknown applies the same rule to ModifiedBy.
            CreatedByOrUnknown = new UIPropertyC<string>(UID(nameof(CreatedByOrUnknown)), UIAutoCompute.Get(CreatedBy, a => string.IsNullOrWhiteSpace(a) ? Resources.GetStringOrDefault("Unknown", "(Unknown)") : a), false);
            ModifiedByOrUnknown = new UIPropertyC<string>(UID(nameof(ModifiedByOrUnknown)), UIAutoCompute.Get(ModifiedBy, a => string.IsNullOrWhiteSpace(a) ? Resources.GetStringOrDefault("Unknown", "(Unknown)") : a), false);
            // Divides by 1000, not 1024: a SizeInKB of 2500 gives 2.5.
            SizeInMB = new UIPropertyS<float>(UID(nameof(SizeInMB)), UIAutoCompute.Get(SizeInKB, a => a / 1000f));
        }

        [JsonProperty]
        public UIPropertyS<Guid> ProjectID { get; }
        [JsonProperty]
        public UIPropertyN<Guid> OrderID { get; }
        [JsonProperty]
        public UIPropertyC<string> ProjectName { get; }
        
        [JsonProperty]
        public UIPropertyS<DateTime> ModifiedUTC { get; }
        [JsonProperty]
        public UIPropertyS<DateTime> CreatedUTC { get; }
        [JsonIgnore]
        public UIPropertyC<string> OrderStatusDisplayName { get; }
        [JsonProperty]
        public UIPropertyN<Guid> OrderStateID { get; }
        [JsonProperty]
        public UIPropertyN<EProjectOrderType> OrderType { get; }
        [JsonProperty]
        public UIPropertyS<int> SizeInKB { get; }
        [JsonProperty]
        public UIPropertyC<string> CreatedBy { get; }
        [JsonProperty]
        public UIPropertyC<string> ModifiedBy { get; }
        [JsonProperty]
        public UIPropertyS<bool> Deleted { get; }
        [JsonIgnore]
        public UIPropertyS<DateTime> CreatedLocal { get; }
        [JsonIgnore]
        public UIPropertyS<bool> FilePending { get; }
        [JsonIgnore]
        public UIPropertyS<int> FileRevision { get; }
        [JsonIgnore]
        public UIPropertyC<string> CheckedOutBy { get; }
        [JsonIgnore]
        public UIPropertyC<string> CreatedByOrUnknown { get; }
        [JsonIgnore]
        public UIPropertyC<string> ModifiedByOrUnknown { get; }
        [JsonIgnore]
        public UIPropertyS<float> SizeInMB { get; }

        public bool IsDeleted()
        {
            return Deleted.Value;
        }

        /// <summary>
        /// Two instances with the same ProjectID are equal even if every other field differs; for
        /// objects that are not StorageProject the result comes from base.Equals.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is StorageProject a ? a.ProjectID.Value == ProjectID.Value : base.Equals(obj);
        }

        protected bool Equals(StorageProject other)
        {
            return Equals(ProjectID.Value, other.ProjectID.Value);
        }

        /// <summary>
        /// Matches Equals by hashing only ProjectID, so ProjectID must not change while the
        /// instance is held in a hash-based set or as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return ProjectID.Value.GetHashCode();
        }

        public override string ToString()
        {
            return ProjectName.Value;
        }

        #region .Portal Ext Sharing Sync

        /// <summary>
        /// Runs the base field copy first, then, only for a Project destination, synchronizes
        /// SharingInformation into it and reports true whatever the base copy returned.
        /// </summary>
        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            var ret = base.CopyFieldsTo(dst);
            if (dst is Project proj)
            {
                proj.SharingInformation.SyncCollection(SharingInformation);
                ret = true;
            }
            return ret;
        }
        #endregion
    }
}
