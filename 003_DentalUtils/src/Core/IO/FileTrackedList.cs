/*
 * Describes tracked files with their timestamps and availability, stored as JSON under one-letter
 * property names, and compares a fresh scan against a stored entry. InSync overwrites a stored
 * entry with new values and reports whether that counts as a change. FileEntryChange adds the
 * resulting change kind to an entry for serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Dental.Utils.Core.IO
{
    public class FileEntry
    {
        [JsonProperty("P")] public string Path;
        [JsonProperty("C")] public DateTime CreationTime;
        [JsonProperty("M")] public DateTime ModificationTime;
        [JsonProperty("I")] public bool IsAvailable;

        [JsonConstructor]
        public FileEntry()
        {
        }

        internal FileEntry(string path, DateTime creationTime, DateTime modificationTime, bool isAvailable)
        {
            this.Path = path;
            this.CreationTime = creationTime;
            this.ModificationTime = modificationTime;
            this.IsAvailable = isAvailable;
        }

        /// <summary>
        /// The later of the two times: created 10:00 and modified 09:00 gives 10:00.
        /// </summary>
        private DateTime GetDate() => CreationTime > ModificationTime
            ? CreationTime
            : ModificationTime;

        public EFileChange InSync(Tuple<DateTime, DateTime, bool> data)
        {
            var oldAvailable = IsAvailable;
            var oldDate = this.GetDate();

            (this.CreationTime, this.ModificationTime, this.IsAvailable) = data;

            // Changed only if availability flipped or the later time moved forward. With a stored
            // time of 10:00, a new time of 11:00 gives Changed, while 09:00 with the same
            // availability gives NoChange, though the fields now hold 09:00.
            if (this.IsAvailable == oldAvailable
                && this.GetDate() <= oldDate)
                return EFileChange.NoChange;
            return EFileChange.Changed;
        }

        public EFileChange InSync(FileEntry older)
        {
            /* In case of the scan list from scratch */
            if (this == older)
                return EFileChange.Added;

            // The older entry is overwritten in place with this entry's values.
            return older.InSync(new Tuple<DateTime, DateTime, bool>(this.CreationTime, this.ModificationTime, this.IsAvailable));
        }

        /// <summary>
        /// Prepends with no separator; Shrink undoes this.
        /// </summary>
        public void Expand(string prefix) => Path = prefix + Path;

        /// <summary>
        /// The opposite of Expand, as a copy: the entry with the prefix cut from the front of its
        /// path; a path that does not start with the prefix is kept whole.
        /// </summary>
        public FileEntry Shrink(string prefix)
            => new(Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? Path[prefix.Length..] : Path, CreationTime, ModificationTime, IsAvailable);
    }

    public class FileEntryChange : FileEntry
    {
        [JsonProperty("T")] public EFileChange ChangeType;

        [JsonConstructor]
        public FileEntryChange()
        {
        }

        public FileEntryChange(EFileChange changeType, FileEntry fe) : base(fe.Path, fe.CreationTime, fe.ModificationTime, fe.IsAvailable)
        {
            this.ChangeType = changeType;
        }

        public FileEntryChange(EFileChange changeType, string path, DateTime creationTime, DateTime modificationTime, bool isAvailable) : base(path, creationTime, modificationTime, isAvailable)
        {
            this.ChangeType = changeType;
        }
    }
}
