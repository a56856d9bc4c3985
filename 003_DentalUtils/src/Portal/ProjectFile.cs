/*
 * Models one stored file with managed properties for its identity, name, size, type, hash, folder
 * and tags, plus two serialized lists of partner Guids. HighPriority is derived from FileName by
 * matching its ending against the static HighPriorityFiles list. Tags reads and writes through
 * TagString, as in Project.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedCollections;

namespace Dental.Utils.Portal
{
	public class ProjectFile : PropertyChangedBase
	{
		#region Many-to-Many Associations

		/// <summary>
		/// These are public readonly fields rather than properties, so the list instances never
		/// change, though their contents can.
		/// </summary>
		[JsonProperty]
		public readonly CompatibleObservableCollection<Guid> SharingPartners = new();
		[JsonProperty]
		public readonly CompatibleObservableCollection<Guid> ReadOnlySharingPartners = new();

		#endregion

		public ProjectFile ()
		{
			ID = new(UID(nameof(ID)));
			FileName = new(UID(nameof(FileName)), javascriptUpdates: false);
			FileSize = new(UID(nameof(FileSize)));
			ContentType = new(UID(nameof(ContentType)), javascriptUpdates: false);
			// The match ignores case and uses the invariant culture. A null or empty name gives
			// false without consulting the list, and any name ending in a listed extension in any
			// letter case gives true.
			HighPriority = new(UID(nameof(HighPriority)), UIAutoCompute.Get(FileName, new Func<string,bool>((a) => !string.IsNullOrEmpty(a) && HighPriorityFiles.Any((ext) => a.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase)))));
			Hash = new(UID(nameof(Hash)), javascriptUpdates: false);
			Folder = new(UID(nameof(Folder)), javascriptUpdates: false);
			TagString = new(UID(nameof(TagString)), new UIPropertyCA<string>(null, null, new[] { nameof(Tags) }, null), javascriptUpdates: false);
		}

		[JsonProperty]
		public UIPropertyS<Guid> ID { get; }

		[JsonProperty]
		public UIPropertyC<string> FileName { get; }

		[JsonProperty]
		public UIPropertyS<ulong> FileSize { get; }

		[JsonProperty]
		public UIPropertyC<string> ContentType { get; }

		[JsonIgnore]
		public UIPropertyS<bool> HighPriority { get; }

		[JsonProperty]
		public UIPropertyC<string> Hash { get; }

		[JsonProperty]
		public UIPropertyC<string> Folder { get; }

		[JsonProperty]
		public UIPropertyC<string> TagString { get; }
		[JsonIgnore]
		public string[] Tags { get => TagString.GetTagsProperty(); set => TagString.SetTagsProperty(value); }

		/// <summary>
		/// The static initializer fills this once per type, from the ManagerFile_Extension resource
		/// string.
		/// </summary>
		[JsonIgnore]
		public static string[] HighPriorityFiles = new string[]
		{
			Resources.GetString("ManagerFile_Extension")
		};
	}
}
