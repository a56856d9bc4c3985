/*
 * Describes a portal project whose values each live in a managed UI property registered under a
 * UID of its own name. The constructor must create each source property before any derived
 * property that reads it. Derived properties are built with UIAutoCompute from a source: the
 * checked-out flag, megabytes, local times, display names with an Unknown fallback, the shared
 * flag and the unshare flag. Source values and the sharing list go to JSON while derived ones
 * carry JsonIgnore. CopyFieldsTo extends the base copy so that a target Project also receives the
 * sharing list.
 */
using System;
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Portal.ModelTools;

namespace Dental.Utils.Portal
{
	public class Project : PropertyChangedBase, IDifferential
	{
		#region Auto-Computed

		[JsonIgnore]
		public readonly UIPropertyS<bool> CanUnshareProject;

		#endregion

		#region Associations

		[JsonProperty]
		public CompatibleObservableCollection<ProjectSharing> SharingInformation { get; } = new();

		#endregion

		public Project ()
		{
			Deleted = new(UID(nameof(Deleted)));
			ProjectID = new(UID(nameof(ProjectID)));
			ProjectName = new(UID(nameof(ProjectName)), javascriptUpdates: false);
			CheckedOutByID = new(UID(nameof(CheckedOutByID)));
			// A null CheckedOutByID gives false, and any Guid gives true.
			IsCheckedOut = new(UID(nameof(IsCheckedOut)), UIAutoCompute.Get(CheckedOutByID,
				new Func<Guid?,bool>((a) => a is not null)));
			CheckedOutBy = new(UID(nameof(CheckedOutBy)), javascriptUpdates: false);
			OrderID = new(UID(nameof(OrderID)));
			GroupID = new(UID(nameof(GroupID)));
			OrderType = new(UID(nameof(OrderType)));
			OrderStateID = new(UID(nameof(OrderStateID)));
			FilePending = new(UID(nameof(FilePending)));
			FileRevision = new(UID(nameof(FileRevision)));
			SizeInKB = new(UID(nameof(SizeInKB)));
			// Divides by 1000, not 1024, so 2500 KB shows as 2.5.
			SizeInMB = new(UID(nameof(SizeInMB)), UIAutoCompute.Get(SizeInKB, new Func<int,float>((a) => a / 1000F)));
			CreatedUTC = new(UID(nameof(CreatedUTC)));
			// ToLocalTime treats a value of unspecified kind as UTC and leaves a value already of
			// local kind unchanged. ModifiedLocal below works the same way.
			CreatedLocal = new(UID(nameof(CreatedLocal)), UIAutoCompute.Get(CreatedUTC, new Func<DateTime,DateTime>((a) => a.ToLocalTime())));
			ModifiedUTC = new(UID(nameof(ModifiedUTC)));
			ModifiedLocal = new(UID(nameof(ModifiedLocal)), UIAutoCompute.Get(ModifiedUTC, new Func<DateTime,DateTime>((a) => a.ToLocalTime())));
			CreatedBy = new(UID(nameof(CreatedBy)), javascriptUpdates: false);
			// Null, empty or whitespace-only names show the Unknown resource string, with
			// (Unknown) as the default passed to GetStringOrDefault. ModifiedByOrUnknown does the
			// same.
			CreatedByOrUnknown = new(UID(nameof(CreatedByOrUnknown)), UIAutoCompute.Get(CreatedBy, new Func<string,string>((a) => string.IsNullOrWhiteSpace(a) ? Resources.GetStringOrDefault("Unknown", "(Unknown)") : a)), javascriptUpdates: false);
			ModifiedBy = new(UID(nameof(ModifiedBy)), javascriptUpdates: false);
			ModifiedByOrUnknown = new(UID(nameof(ModifiedByOrUnknown)), UIAutoCompute.Get(ModifiedBy, new Func<string,string>((a) => string.IsNullOrWhiteSpace(a) ? Resources.GetStringOrDefault("Unknown", "(Unknown)") : a)), javascriptUpdates: false);

			// IsShared follows the watcher's ContainsItems rather than reading SharingInformation
			// directly.
			var sharingInformationWatcher = new CollectionWatcher<ProjectSharing>(SharingInformation);
			IsShared = new(UID(nameof(IsShared)), UIAutoCompute.Get(sharingInformationWatcher.ContainsItems));

			TagString = new(UID(nameof(TagString)), new UIPropertyCA<string>(null, null, new[] { nameof(Tags) }, null), javascriptUpdates: false);
			// Only OrderStateID is the source. OrderType and GroupID are read whenever the lambda
			// runs, which is why they are created above. The result is true when OrderFlowTools
			// compares the state to InTransit as greater or equal, or finds it equal to None, for
			// this order type and group.
			CanUnshareProject = new(UID(nameof(CanUnshareProject)), UIAutoCompute.Get(OrderStateID,
				new Func<Guid,bool>((state) => OrderFlowTools.CompareStatesByLeftID(OrderType.Value, GroupID.Value, state, "InTransit", (a, b) => a >= b) ||
				OrderFlowTools.CompareStatesByLeftID(OrderType.Value, GroupID.Value, state, "None", (a, b) => a == b))));
		}

		[JsonProperty]
		public UIPropertyS<Guid> ProjectID { get; }

		public bool IsDeleted () => Deleted.Value;
		[JsonProperty]
		public UIPropertyS<bool> Deleted { get; }

		[JsonProperty]
		public UIPropertyC<string> ProjectName { get; }

		[JsonProperty]
		public UIPropertyN<Guid> CheckedOutByID { get; }

		[JsonIgnore]
		public UIPropertyS<bool> IsCheckedOut { get; }

		[JsonProperty]
		public UIPropertyC<string> CheckedOutBy { get; }

		[JsonProperty]
		public UIPropertyN<Guid> OrderID { get; }

		[JsonProperty]
		public UIPropertyN<Guid> GroupID { get; }

		[JsonProperty]
		public UIPropertyS<EProjectOrderType> OrderType { get; }

		[JsonProperty]
		public UIPropertyS<Guid> OrderStateID { get; }

		[JsonProperty]
		public UIPropertyS<bool> FilePending { get; }

		[JsonProperty]
		public UIPropertyS<int> FileRevision { get; }

		[JsonProperty]
		public UIPropertyS<int> SizeInKB { get; }

		[JsonIgnore]
		public UIPropertyS<float> SizeInMB { get; }

		[JsonProperty]
		public UIPropertyS<DateTime> CreatedUTC { get; }

		[JsonIgnore]
		public UIPropertyS<DateTime> CreatedLocal { get; }

		[JsonProperty]
		public UIPropertyS<DateTime> ModifiedUTC { get; }

		[JsonIgnore]
		public UIPropertyS<DateTime> ModifiedLocal { get; }

		[JsonProperty]
		public UIPropertyC<string> CreatedBy { get; }

		[JsonIgnore]
		public UIPropertyC<string> CreatedByOrUnknown { get; }

		[JsonProperty]
		public UIPropertyC<string> ModifiedBy { get; }

		[JsonIgnore]
		public UIPropertyC<string> ModifiedByOrUnknown { get; }

		[JsonIgnore]
		public UIPropertyS<bool> IsShared { get; }

		[JsonProperty]
		public UIPropertyC<string> TagString { get; }
		/// <summary>
		/// Tags has no storage of its own and reads and writes through TagString, which is the form
		/// that gets serialized.
		/// </summary>
		[JsonIgnore]
		public string[] Tags { get => TagString.GetTagsProperty(); set => TagString.SetTagsProperty(value); }


		/// <summary>
		/// Returns true whenever the target is a Project, because its sharing list is synced to
		/// this one. Otherwise it returns the base result unchanged.
		/// </summary>
		protected override bool CopyFieldsTo (IPropertyChanged dst)
		{
			var r = base.CopyFieldsTo(dst);

			if (dst is Project p)
			{
				p.SharingInformation.SyncCollection(SharingInformation);
				r = true;
			}

			return r;
		}
	}
}
