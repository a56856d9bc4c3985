/*
 * Models a sales channel with a name, pricelist and address, each held in a managed property.
 * Initials is recomputed from Name through UIAutoCompute, and ShowPrices is built with true as its
 * second UIPropertyCA argument. The copy constructor first builds every property, then copies the
 * values from another instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
	public class SalesChannel : PropertyChangedBase, IDifferential
	{
		#region Auto-Computed

		[JsonIgnore]
		public readonly UIPropertyS<bool> ShowPrices;

		#endregion

		public SalesChannel ()
		{
			// Returns the first character of the name in upper case, using the current culture.
			// For example, dental gives D, while a null or whitespace-only name gives an empty
			// string. A name with a leading space gives a space.
			string ComputeInitials (string name)
			{
				string initials = string.Empty;
				if (!string.IsNullOrWhiteSpace(name))
				{
					initials = name.Substring(0, 1).ToUpper();
				}
				return initials;
			}

			Deleted = new(UID(nameof(Deleted)));
			ID = new(UID(nameof(ID)));
			Name = new(UID(nameof(Name)), javascriptUpdates: false);
			Pricelist = new(UID(nameof(Pricelist)), javascriptUpdates: false);
			Address = new(UID(nameof(Address)), javascriptUpdates: false);
			Initials = new(UID(nameof(Initials)), UIAutoCompute.Get(Name, new Func<string,string>(ComputeInitials)), javascriptUpdates: false);
			ShowPrices = new(UID(nameof(ShowPrices)), new UIPropertyCA<bool>(null, true, null, null));
		}

		/// <summary>
		/// The call to this() must run first so that every property exists before CopyTo fills it.
		/// </summary>
		public SalesChannel (SalesChannel data)
			: this()
		{
			data.CopyTo(this);
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		public bool IsDeleted () => Deleted.Value;
		[JsonProperty]
		public UIPropertyS<bool> Deleted { get; }

		[JsonProperty]
		public UIPropertyC<string> Name { get; }

		[JsonProperty]
		public UIPropertyC<Pricelist> Pricelist { get; }

		[JsonProperty]
		public UIPropertyC<Address> Address { get; }

		[JsonProperty]
		public UIPropertyC<string> Initials { get; }

		/// <summary>
		/// Returns the current value of Name, which may be null.
		/// </summary>
		public override string ToString ()
		{
			return Name.Value;
		}
	}
}
