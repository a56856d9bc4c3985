/*
 * Models one order article as a set of observable UI properties, most of them serialized to JSON
 * and the rest derived from other properties through auto-compute. The constructor creates every
 * property with an ID built from its name and wires the derived ones (display names, VAT price,
 * totals, deletability, default flag) to their sources. Count, Price, Discount and Vat clamp
 * incoming values and, after changing, raise the static PriceChanged event, so one listener can
 * follow pricing changes on any article without subscribing to each instance.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Dental.Utils.BrandManagement;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Action = System.Action;

namespace Dental.Utils.Portal
{
	/// <summary>
	/// Represents an article in the lab or the bill
	/// </summary>
	public class OrderArticle : PropertyChangedBase
	{
		#region Serialized properties
		[Obsolete("This is always NewGuid so it has no real use. Please use ArticleNumber instead, which is unique within a group.")]
		[JsonProperty] public UIPropertyS<Guid> ID { get; }
		[JsonProperty] public UIPropertyC<string> PictureLink { get; }
		[JsonProperty] public UIPropertyC<string> ArticleNumber { get; }
		[JsonProperty] public UIPropertyC<string> Description { get; }
		[JsonProperty] public UIPropertyS<int> Count { get; }
		[JsonProperty] public UIPropertyS<decimal> Price { get; }
		[JsonProperty] public UIPropertyS<decimal> Discount { get; }
		[JsonProperty] public UIPropertyS<decimal> Vat { get; }
		[JsonProperty] public UIPropertyC<string> Currency { get; }
		[JsonProperty] public UIPropertyC<string> GeometryDisplayName { get; }
		[JsonIgnore] public UIPropertyC<string> GeometryDisplayNameUI { get; set; }
		[JsonProperty] public UIPropertyC<string> ImplantDescriptor { get; }
		[JsonProperty] public UIPropertyN<int> HandlingTime { get; }
		[JsonIgnore] public UIPropertyS<decimal> PriceVat { get; }
		[JsonIgnore] public UIPropertyS<decimal> Total { get; }
		[JsonIgnore] public UIPropertyS<decimal> TotalVat { get; }
		[JsonProperty] public UIPropertyC<string> Worktype { get; }
		[JsonProperty] public UIPropertyC<string> Material { get; }
		[JsonIgnore] public UIPropertyC<string> MaterialDisplayName { get; }
		[JsonProperty] public UIPropertyC<string> Teeth { get; }
		[JsonProperty] public UIPropertyN<int> Tooth { get; }
		[JsonProperty] public UIPropertyN<float> Height { get; }
		[JsonProperty] public UIPropertyC<string> Color { get; }
		[JsonProperty] public UIPropertyS<bool> IsAddon { get; }
		[JsonIgnore] public UIPropertyS<bool> CanBeDeleted { get; }
		[JsonProperty] public UIPropertyC<string> Category { get; }
		[JsonProperty] public UIPropertyN<int> MinAmount { get; }
		[JsonProperty] public UIPropertyN<int> MaxAmount { get; }
		[JsonProperty] public UIPropertyS<bool> HiddenFromSelection { get; }
		[JsonProperty] public readonly CompatibleObservableCollection<string> Geometries = new(null);
		#endregion
		[JsonIgnore] public readonly UIPropertyC<string> PlainGeometryDisplayNameUI;
		[JsonIgnore] public readonly UIPropertyS<bool> HasGeometryDisplayName;
		[JsonIgnore] public readonly UIPropertyN<int> VatIndex;
		[JsonIgnore] public UIPropertyS<bool> DisplayCurrencyBeforePrice { get; }
		[JsonIgnore] public readonly Property<bool> IsDefaultArticle;

		public OrderArticle()
		{
			// MinAmount is created first because CanBeDeleted below passes it straight into
			// auto-compute, and Count's validator reads its value.
			MinAmount = new(UID(nameof(MinAmount)));
			MaxAmount = new(UID(nameof(MaxAmount)));
			HiddenFromSelection = new(UID(nameof(HiddenFromSelection)));
			ID = new(UID(nameof(ID)));
			PictureLink = new(UID(nameof(PictureLink)));
			ArticleNumber = new(UID(nameof(ArticleNumber)));
			Description = new(UID(nameof(Description)));
			Worktype = new(UID(nameof(Worktype)));
			Material = new(UID(nameof(Material)));
			Currency = new(UID(nameof(Currency)));
			HandlingTime = new(UID(nameof(HandlingTime)));
			// A leading '#' is dropped for display, so "#ABC" shows as "ABC"; null, blank or
			// unprefixed values pass through unchanged.
			MaterialDisplayName = new(UID(nameof(MaterialDisplayName)), UIAutoCompute.Get((IPropertyByType<string>)Material, mat =>
			{
				return !string.IsNullOrWhiteSpace(mat) && mat.StartsWith("#") ? mat[1..] : mat;
			}));
			GeometryDisplayName = new(UID(nameof(GeometryDisplayName)));
			ImplantDescriptor = new(UID(nameof(ImplantDescriptor)));
			// A blank geometry shows the "not defined" resource text; otherwise the geometry name
			// is formatted into the "ImplantInfo_Text" resource.
			GeometryDisplayNameUI = new(UID(nameof(GeometryDisplayNameUI)), UIAutoCompute.Get((IPropertyByType<string>)GeometryDisplayName, geo => string.IsNullOrWhiteSpace(geo) ? Resources.GetString("ImplantInfo_Text_NotDefined") : Resources.GetString("ImplantInfo_Text", geo)));
			// Same fallback as GeometryDisplayNameUI, but a set geometry name is shown as is,
			// without the resource template.
			PlainGeometryDisplayNameUI = new(UID(nameof(PlainGeometryDisplayNameUI)), UIAutoCompute.Get((IPropertyByType<string>)GeometryDisplayName, geo => string.IsNullOrWhiteSpace(geo) ? Resources.GetString("ImplantInfo_Text_NotDefined") : geo));
			// True only when the brand configuration enables showing the implant geometry name and
			// the name is not blank.
			HasGeometryDisplayName = new(UID(nameof(HasGeometryDisplayName)), UIAutoCompute.Get(GeometryDisplayName, d => BrandConfig.GetBrandConfigBooleanValue(BrandConfig.ConfigEntries.ShowImplantGeometryDisplayName) && !string.IsNullOrWhiteSpace(d)));
			// Only the "£" symbol is placed before the price; every other currency, including
			// null, goes after it.
			DisplayCurrencyBeforePrice = new(UID(nameof(DisplayCurrencyBeforePrice)), UIAutoCompute.Get(Currency, c => c == "£"));

			// Both handlers raise the static event with a null sender, so listeners cannot tell
			// which article changed.
			void AfterCountChanged(bool enforce, UIPropertyBase<int> self) => PriceChanged?.Invoke(null, EventArgs.Empty);
			void AfterPricingChanged(bool enforce, UIPropertyBase<decimal> self) => PriceChanged?.Invoke(null, EventArgs.Empty);
			// Count is clamped to at least MinAmount, or 0 when MinAmount is unset: with MinAmount
			// 2, setting 1 stores 2; with no minimum, setting -3 stores 0.
			Count = new(UID(nameof(Count)), new UIPropertyCA<int>(AfterCountChanged, (value, self) => Math.Max(value, MinAmount.Value ?? 0)));
			// Price and Vat have a floor of -1 while Discount has a floor of 0; for example,
			// setting Price to -5 stores -1.
			static decimal ValidatePrice(decimal value, PropertyBase<decimal> self) => Math.Max(value, -1);
			static decimal ValidateDiscount(decimal value, PropertyBase<decimal> self) => Math.Max(value, 0);
			static decimal ValidateVat(decimal value, PropertyBase<decimal> self) => Math.Max(value, -1);
			Price = new(UID(nameof(Price)), new UIPropertyCA<decimal>(AfterPricingChanged, ValidatePrice));
			Discount = new(UID(nameof(Discount)), new UIPropertyCA<decimal>(AfterPricingChanged, ValidateDiscount));
			Vat = new(UID(nameof(Vat)), new UIPropertyCA<decimal>(AfterPricingChanged, ValidateVat));
			VatIndex = new(UID(nameof(VatIndex)));
			// VAT is a percentage added on top of the price: Price 100 with Vat 25 gives 100 *
			// 1.25 = 125. Discount is not applied here.
			PriceVat = new(UID(nameof(PriceVat)), UIAutoCompute.Get(Price, Vat, (price, vat) => price * (1.00m + vat / 100.00m)));

			// Total uses the net price and ignores Discount: Count 3 at Price 100 gives 300, and
			// TotalVat with a PriceVat of 125 gives 375.
			Total = new(UID(nameof(Total)), UIAutoCompute.Get(Count, Price, (a, b) => a * b));
			TotalVat = new(UID(nameof(TotalVat)), UIAutoCompute.Get(Count, PriceVat, (a, b) => a * b));
			Tooth = new(UID(nameof(Tooth)));
			Teeth = new(new UniqueID(this, "Teeth"));
			Height = new(UID(nameof(Height)));
			Color = new(UID(nameof(Color)));
			IsAddon = new(UID(nameof(IsAddon)));
			// An article can be deleted only when it has no minimum amount, meaning MinAmount is
			// null or 0.
			CanBeDeleted = new(UID(nameof(CanBeDeleted)), UIAutoCompute.Get(MinAmount, (o) => (o ?? 0) == 0));
			Category = new(UID(nameof(Category)));
			// Matches a Category of "#Default" in any letter case; this is a plain Property, not a
			// UI property.
			IsDefaultArticle = new(AutoCompute.Get(Category, c => "#Default".Equals(c, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// Static, so it is shared by every OrderArticle instance and fires for a change on any of
		/// them.
		/// </summary>
		public static event EventHandler? PriceChanged;
	}
}
