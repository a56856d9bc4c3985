/*
 * Holds one feedback entry (title, content, a problem flag and publisher, product and version
 * strings) as observable properties, each identified by UID of its own name. All of them are
 * serialized. Unlike DeliveryCosts and Encode, it does not implement IDifferential and has no
 * Deleted flag.
 */
using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
	public class Feedback : PropertyChangedBase
	{
		public Feedback()
		{
			ID = new(UID(nameof(ID)), null);
			IsProblem = new(UID(nameof(IsProblem)), null);
			Title = new(UID(nameof(Title)));
			Content = new(UID(nameof(Content)));
			Publisher = new(UID(nameof(Publisher)));
			Product = new(UID(nameof(Product)));
			Version = new(UID(nameof(Version)));
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyS<bool> IsProblem { get; }

		[JsonProperty]
		public UIPropertyC<string> Title { get; }

		[JsonProperty]
		public UIPropertyC<string> Content { get; }

		[JsonProperty]
		public UIPropertyC<string> Publisher { get; }

		[JsonProperty]
		public UIPropertyC<string> Product { get; }

		[JsonProperty]
		public UIPropertyC<string> Version { get; }
	}
}
