/*
 * Holds one note attached to an order as a set of property wrappers, each built in the constructor
 * with an ID made by UID from its own member name. Most values are plain serialized fields.
 * CreatedDtTm and CreatedByText are derived through UIAutoCompute from properties created before
 * them, so the constructor order matters: a derived property must come after every source it
 * reads.
 */
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
	using Newtonsoft.Json;

	public class OrderNote : PropertyChangedBase, IDifferential
	{
		public OrderNote()
		{
			ID = new UIPropertyS<Guid>(UID(nameof(ID)));
			GroupName = new UIPropertyC<string>(UID(nameof(GroupName)));
			OrganizationName = new UIPropertyC<string>(UID(nameof(OrganizationName)));
			OrderID = new UIPropertyS<Guid>(UID(nameof(OrderID)));
			IsInternal = new UIPropertyS<bool>(UID(nameof(IsInternal)));
			Content = new UIPropertyC<string>(UID(nameof(Content)));
			CreatedBy = new UIPropertyC<string>(UID(nameof(CreatedBy)));
			CreatedUTC = new UIPropertyS<DateTime>(UID(nameof(CreatedUTC)));
			// Derived from CreatedUTC by a lambda that calls ToLocalTime, so CreatedUTC has to be
			// created on an earlier line.
			CreatedDtTm = new UIPropertyS<DateTime>(UID(nameof(CreatedDtTm)), UIAutoCompute.Get(CreatedUTC, c => c.ToLocalTime()));
			ReadBy = new UIPropertyC<string>(UID(nameof(ReadBy)));
			ReadUTC = new UIPropertyN<DateTime>(UID(nameof(ReadUTC)));
			IsCustomerNote = new UIPropertyS<bool>(UID(nameof(IsCustomerNote)));
			// A note that is not internal gets a suffix in brackets: the organisation for a
			// customer note, otherwise the group. For example, CreatedBy "admin" with
			// OrganizationName "Lab A" and IsCustomerNote true gives "admin (Lab A)". With
			// IsCustomerNote false and GroupName "Staff" it gives "admin (Staff)". An internal
			// note shows just "admin". A null name concatenates as empty, giving "admin ()".
			CreatedByText = new UIPropertyC<string>(UID(nameof(CreatedByText)), UIAutoCompute.Get(CreatedBy, OrganizationName, GroupName, IsCustomerNote, IsInternal, (user, org, group, isCustomerNote, isInternal) =>
				                                                                                 {
																												 if (!isInternal) {
																													 return user + " (" + (isCustomerNote ? org : group) + ")";
																												 }

																												 return user;
																											 }));
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyC<string> GroupName { get; }

		[JsonProperty]
		public UIPropertyC<string> OrganizationName { get; }

		[JsonProperty]
		public UIPropertyS<Guid> OrderID { get; }

		[JsonProperty]
		public UIPropertyS<bool> IsInternal { get; }

		[JsonProperty]
		public UIPropertyC<string> Content { get; }

		[JsonProperty]
		public UIPropertyC<string> CreatedBy { get; }

		[JsonProperty]
		public UIPropertyC<string> CreatedByText { get; }

		[JsonProperty]
		public UIPropertyS<DateTime> CreatedUTC { get; }

		[JsonProperty]
		public UIPropertyC<string> ReadBy { get; }

		[JsonProperty]
		public UIPropertyN<DateTime> ReadUTC { get; }

		[JsonProperty]
		public UIPropertyS<bool> IsCustomerNote { get; }

		public UIPropertyS<DateTime> CreatedDtTm { get; }

		/// <summary>
		/// Required by IDifferential. A note has no deleted flag to consult, so this always answers
		/// false.
		/// </summary>
		public bool IsDeleted()
		{
			return false;
		}
	}
}
