/*
 * Defines a JSON-serializable address record whose fields are UI property wrappers, each created
 * in the constructor with an identifier from UID. CountryID is mirrored into a nullable
 * UICountryID through a TypeCast so the UI can show an empty selection. ToString builds a one-line
 * summary, also exposed as FullInfo, and MatchSearch and Match support searching and comparing
 * addresses.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using Dental.Utils.MVVM.SearchHost;
using System;


namespace Dental.Utils.Portal
{
	/// <summary>
	/// Opt-in mode means only members tagged JsonProperty are written; the JsonIgnore tags below
	/// mark the helper members as excluded.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Address : PropertyChangedBase, IDirectSearchable
	{
		public const char SearchSeparator = ';';

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }
		[JsonProperty]
		public UIPropertyC<string> Name { get; }
		[JsonProperty]
		public UIPropertyC<string> VAT { get; }
		[JsonProperty]
		public UIPropertyC<string> Street { get; }
		[JsonProperty]
		public UIPropertyC<string> Zip { get; }
		[JsonProperty]
		public UIPropertyC<string> City { get; }
		[JsonProperty]
		public UIPropertyS<Guid> CountryID { get; }
		[JsonProperty]
		public UIPropertyC<string> Country { get; }
		[JsonProperty]
		public UIPropertyC<string> Phone { get; }
		[JsonProperty]
		public UIPropertyC<string> EMail { get; }

		[JsonProperty]
		public UIPropertyN<bool> IsBillingAddress { get; }
		[JsonProperty]
		public UIPropertyN<bool> IsShippingAddress { get; }

		[JsonIgnore]
		public readonly UIPropertyN<Guid> UICountryID;
		[JsonIgnore]
		private readonly TypeCast<Guid, Guid?> _cast;

		[JsonIgnore]
		public string FullInfo => ToString();

		public Address()
		{
			// An ID of Guid.Empty is what ToString treats as an address with no data.
			ID = new(UID(nameof(ID)) ,new UIPropertyCA<Guid>(validator: null, defaultValue: Guid.Empty, derivedProperties: [nameof(FullInfo)]));

			Name = new(UID(nameof(Name)), javascriptUpdates: false);
			VAT = new(UID(nameof(VAT)), javascriptUpdates: false);
			Street = new(UID(nameof(Street)), javascriptUpdates: false);
			Zip = new(UID(nameof(Zip)), javascriptUpdates: false);
			City = new(UID(nameof(City)), javascriptUpdates: false);
			CountryID = new(UID(nameof(CountryID)));
			Country = new(UID(nameof(Country)), javascriptUpdates: false);
			Phone = new(UID(nameof(Phone)), javascriptUpdates: false);
			EMail = new(UID(nameof(EMail)), javascriptUpdates: false);

			// New addresses default to shipping only: billing starts false, shipping starts true.
			IsBillingAddress = new(UID(nameof(IsBillingAddress)), new UIPropertyCA<bool?>(validator: null, defaultValue: false));
			IsShippingAddress = new(UID(nameof(IsShippingAddress)), new UIPropertyCA<bool?>(validator: null, defaultValue: true));

			UICountryID = new(UID(nameof(UICountryID)));

			_cast = new(CountryID, UICountryID,
				arg => arg,
				arg => arg ?? Guid.Empty);
		}

		public override string ToString()
		{
			// For Name "Lab", Street "Main 1", Zip "1000", City "Ulm" this yields "Lab: Main 1 -
			// 1000 Ulm"; with an empty ID it yields "---".
			if (ID.Value != Guid.Empty)
				return Name.Value + ": " + Street.Value + " - " + Zip.Value + " " + City.Value;
			return "---";
		}


		public bool MatchSearch(ISearchHost host)
		{
			// Short-circuits at the first field that matches; Zip is not among the searched
			// fields.
			return Name.MatchSearch(host) ||
					Street.MatchSearch(host) ||
					City.MatchSearch(host) ||
					Country.MatchSearch(host) ||
					Phone.MatchSearch(host) ||
					EMail.MatchSearch(host) ||
					VAT.MatchSearch(host);
		}

		public static bool Match(Address a, Address b)
		{
			// A null on either side counts as a match, so only two non-null addresses with
			// different ID values return false.
			if (a == b)
				return true;
			if (b == null)
				return true;
			if (a == null)
				return true;

			return a.ID.Value == b.ID.Value;
		}
	}
}
