/*
 * Describes one stored file by name, content type, hash, revision, size in kilobytes and a
 * category from EFileType, each an observable property set up in the constructor. FilePending is
 * the only property without JsonProperty.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    public class File : PropertyChangedBase
    {
		/// <summary>
		/// Newtonsoft writes enums as their numbers by default, so these explicit values are what
		/// stored JSON holds, and renumbering a member would change how existing data reads. A zero
		/// value, such as default(EFileType), reads as Unknown rather than Undefined, which is -1.
		/// </summary>
		public enum EFileType
		{
			Undefined = -1,
			Unknown = 0,
			VarianceAnalysisScan = 1,
			VarianceAnalysisPictureI = 2,
			VarianceAnalysisPictureX = 3,
			VarianceAnalysisPictureY = 4,
			VarianceAnalysisPictureZ = 5,
			VarianceAnalysisPictureMinusZ = 6,
			ScreenshotX = 7,
			ScreenshotY = 8,
			ScreenshotZ = 9,
			ScreenshotNegativZ = 10,
			ScreenshotI = 11,
		}

        public File()
        {
            ID = new(UID(nameof(ID)), null);
            FileName = new(UID(nameof(FileName)));
			ContentType = new(UID(nameof(ContentType)));
			Hash = new(UID(nameof(Hash)));
            FilePending = new(UID(nameof(FilePending)), null);
            FileRevision = new(UID(nameof(FileRevision)), null);
			SizeInKB = new(UID(nameof(SizeInKB)));
			FileType = new(UID(nameof(FileType)), null);
		}

		[JsonProperty]
        public UIPropertyS<Guid> ID { get; }

        [JsonProperty]
        public UIPropertyC<string> FileName { get; }

        [JsonProperty]
        public UIPropertyC<string> ContentType { get; }

		[JsonProperty]
		public UIPropertyC<string> Hash { get; }

		public UIPropertyS<bool> FilePending { get; }

		[JsonProperty]
		public UIPropertyS<int> FileRevision { get; }

		[JsonProperty]
		public UIPropertyN<uint> SizeInKB { get; }

		[JsonProperty]
		public UIPropertyS<EFileType> FileType { get; }
    }
}
