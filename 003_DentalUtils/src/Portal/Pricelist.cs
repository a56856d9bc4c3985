/*
 * Represents a pricelist whose identity is its ID. Equality and the hash code use ID.Value alone,
 * so two instances with the same ID count as equal whatever their name or currency. A shared Empty
 * instance is built once in the static constructor.
 */
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	/// <summary>
	/// The pricelist of a concrete organisation.
	/// </summary>
	public class Pricelist : PropertyChangedBase, IDifferential
	{
		/// <summary>
		/// Set by the static constructor. Any Pricelist whose ID is Guid.Empty compares equal to
		/// it.
		/// </summary>
		public static Pricelist Empty;

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyC<string> Name { get; }

		[JsonProperty]
		public UIPropertyS<bool> Deleted { get; }

		[JsonProperty]
		public UIPropertyC<string> Currency { get; }

		[JsonProperty]
		public UIPropertyS<bool> IsDefault { get; }

		static Pricelist()
		{
			Empty = new Pricelist();
			Empty.ID.Set(Guid.Empty, false, true, true);
			Empty.Name.Set("---", false, true, true);
			Empty.IsDefault.Set(true, false, true, true);
			Empty.Currency.Set("€", false, true, true);
		}

		public Pricelist()
		{
			// ID is the only property here marked Uncopyable.
			ID = new UIPropertyS<Guid>(UID(nameof(ID))) { Uncopyable = true };
			Name = new UIPropertyC<string>(UID(nameof(Name)));
			Currency = new UIPropertyC<string>(UID(nameof(Currency)));
			IsDefault = new UIPropertyS<bool>(UID(nameof(IsDefault)));
			Deleted = new UIPropertyS<bool>(UID(nameof(Deleted)));
		}

		public bool IsDeleted()
		{
			return Deleted.Value;
		}

		/// <summary>
		/// Any object that is not a Pricelist, null included, is handed to the base Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Pricelist other)
			{
				return other.ID.Value == ID.Value;
			}

			return base.Equals(obj);
		}

		protected bool Equals(Pricelist other)
		{
			return Equals(ID.Value, other.ID.Value);
		}

		public override int GetHashCode()
		{
			return ID.Value.GetHashCode();
		}

		/// <summary>
		/// Shows the name, so Empty displays as "---".
		/// </summary>
		public override string ToString()
		{
			return Name.Value;
		}
	}
}
