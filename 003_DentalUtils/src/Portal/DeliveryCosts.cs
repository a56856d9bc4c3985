/*
 * Holds one row of delivery days and prices, standard and express, for a country, as observable
 * properties built in the constructor. Members marked JsonProperty carry the stored data. The
 * JsonIgnore fields are display values derived through UIAutoCompute, or view flags. After
 * deserialization the display values come from the restored prices and currency, not from JSON.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
	public class DeliveryCosts : PropertyChangedBase, IDifferential
	{
		public DeliveryCosts()
		{
			ID = new(UID(nameof(ID)), null);
			Deleted = new(UID(nameof(Deleted)), null);
			GroupID = new(UID(nameof(GroupID)), null);
			CountryID = new(UID(nameof(CountryID)));
			Country = new(UID(nameof(Country)));
			DaysStandard = new(UID(nameof(DaysStandard)));
			PriceStandard = new(UID(nameof(PriceStandard)));
			DaysExpress = new(UID(nameof(DaysExpress)));
			PriceExpress = new(UID(nameof(PriceExpress)));
			Currency = new(UID(nameof(Currency)));

			// locally defined
			PriceStandardText = new(UID(nameof(PriceStandardText)), UIAutoCompute.Get(PriceStandard, ComputePrice));
			// Each price text follows its price: ComputePrice turns 12.5 into "12.50", with the
			// current culture's decimal separator, and turns null into an empty string, so a
			// missing price shows as a blank field.
			PriceExpressText = new(UID(nameof(PriceExpressText)), UIAutoCompute.Get(PriceExpress, ComputePrice));

			// Both header fields use the UID of their own names, so each header has an
			// identifier distinct from its price text.
			PriceStandardHeaderText = new(UID(nameof(PriceStandardHeaderText)), UIAutoCompute.Get(Currency, ComputePriceStandardHeader));
			// Both headers are derived from Currency rather than from the prices. A null currency
			// reaches the resource string as "?".
			PriceExpressHeaderText = new(UID(nameof(PriceExpressHeaderText)), UIAutoCompute.Get(Currency, ComputePriceExpressHeader));

			// Both view flags are built around a UIPropertyCA whose default is true. Being
			// JsonIgnore fields, they are never read from JSON.
			ShowPrices = new(UID(nameof(ShowPrices)), new UIPropertyCA<bool>(defaultValue: true));
			ShowExpressDelivery = new(UID(nameof(ShowExpressDelivery)), new UIPropertyCA<bool>(defaultValue: true));

			// These static local functions capture no instance state, so each computed value
			// depends only on the property handed to UIAutoCompute.Get.
			static string ComputePrice(decimal? price) => price?.ToString("0.00") ?? string.Empty;
			static string ComputePriceStandardHeader(string? currency) => Resources.GetString("TextBox_CarrierDeliveryStandardPrice_Header", currency ?? "?");
			static string ComputePriceExpressHeader(string? currency) => Resources.GetString("TextBox_CarrierDeliveryExpressPrice_Header", currency ?? "?");
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		public bool IsDeleted() => Deleted.Value;

		[JsonProperty]
		public UIPropertyS<bool> Deleted { get; }

		[JsonProperty]
		public UIPropertyS<Guid> GroupID { get; }

		[JsonProperty]
		public UIPropertyC<string> Country { get; }

		[JsonProperty]
		public UIPropertyN<Guid> CountryID { get; }

		[JsonProperty]
		public UIPropertyN<int> DaysStandard { get; }

		[JsonProperty]
		public UIPropertyN<decimal> PriceStandard { get; }

		[JsonProperty]
		public UIPropertyN<int> DaysExpress { get; }

		[JsonProperty]
		public UIPropertyN<decimal> PriceExpress { get; }

		[JsonIgnore]
		public readonly UIPropertyC<string> PriceStandardText;

		[JsonIgnore]
		public readonly UIPropertyC<string> PriceExpressText;

		[JsonProperty]
		public UIPropertyC<string> Currency { get; }

		[JsonIgnore]
		public readonly UIPropertyC<string> PriceStandardHeaderText;

		[JsonIgnore]
		public readonly UIPropertyC<string> PriceExpressHeaderText;

		[JsonIgnore]
		public readonly UIPropertyS<bool> ShowPrices;

		[JsonIgnore]
		public readonly UIPropertyS<bool> ShowExpressDelivery;
	}
}
