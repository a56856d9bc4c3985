/*
 * Models an organisation as a node in a tree. Parent points upward, while Children and
 * PendingChildren hold two lists of sub-organisations, next to details such as names, picture,
 * credits and addresses. Scalar values live in property wrappers created in the constructor. The
 * three collections are readonly fields created at declaration, so copying onto another instance
 * has to fill the target's existing collections rather than replace them, which is what
 * CopyFieldsTo does.
 */
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	public class Organization : PropertyChangedBase
	{
		/// <summary>
		/// Readonly, so the collection instance is fixed for the object's lifetime and only its
		/// contents can change.
		/// </summary>
		[JsonProperty]
		public readonly CompatibleCollection<Address> Addresses = new CompatibleCollection<Address>();

		[JsonProperty]
		public readonly CompatibleObservableCollection<Organization> Children = new CompatibleObservableCollection<Organization>();

		[JsonProperty]
		public readonly CompatibleObservableCollection<Organization> PendingChildren = new CompatibleObservableCollection<Organization>();

		public Organization()
		{
			Deleted = new UIPropertyS<bool>(UID(nameof(Deleted)));
			ID = new UIPropertyN<Guid>(UID(nameof(ID)));
			NickName = new UIPropertyC<string>(UID(nameof(NickName)));
			DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)));
			Info = new UIPropertyC<string>(UID(nameof(Info)));
			HomePage = new UIPropertyC<string>(UID(nameof(HomePage)));
			PictureID = new UIPropertyN<Guid>(UID(nameof(PictureID)));
			IsParentPending = new UIPropertyN<bool>(UID(nameof(IsParentPending)));
			Parent = new UIPropertyC<Organization>(UID(nameof(Parent)));

			Credits = new UIPropertyN<int>(UID(nameof(Credits)));
			CreditsExpirationDate = new UIPropertyN<DateTime>(UID(nameof(CreditsExpirationDate)));
		}

		[JsonProperty]
		public UIPropertyS<bool> Deleted { get; }

		[JsonProperty]
		public UIPropertyN<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyC<string> NickName { get; }

		[JsonProperty]
		public UIPropertyC<string> DisplayName { get; }

		[JsonProperty]
		public UIPropertyC<string> Info { get; }

		[JsonProperty]
		public UIPropertyC<string> HomePage { get; }

		[JsonProperty]
		public UIPropertyN<Guid> PictureID { get; }

		[JsonProperty]
		public UIPropertyN<bool> IsParentPending { get; }

		[JsonProperty]
		public UIPropertyN<int> Credits { get; }

		[JsonProperty]
		public UIPropertyN<DateTime> CreditsExpirationDate { get; }

		[JsonProperty]
		public UIPropertyC<Organization> Parent { get; }

		/// <summary>
		/// Runs the base copy first. When the target is an Organization, it then syncs both child
		/// lists into the target's own collection instances and returns true even if the base copy
		/// returned false. For any other target the base result passes through unchanged. Addresses
		/// is not touched by this override.
		/// </summary>
		protected override bool CopyFieldsTo(IPropertyChanged dst)
		{
			var result = base.CopyFieldsTo(dst);
			if (dst is Organization organization)
			{
				organization.Children.SyncCollection(Children);
				organization.PendingChildren.SyncCollection(PendingChildren);

				result = true;
			}

			return result;
		}
	}
}
