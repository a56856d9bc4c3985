/*
 * Wraps a value with creation and modification times and an availability flag. Static helpers
 * convert between strings of attribute letters and System.IO or Windows.Storage attribute flags,
 * and wrap path helpers.
 */
using System;
using System.IO;

#pragma warning disable CA1416
#pragma warning disable CS1998

namespace Dental.Utils.Core.IO
{
    public class TimedObject<T>
    {
        public readonly T Object;
        public readonly DateTimeOffset DateCreated, DateModified;
        
        public readonly bool IsAvailable;

        /// <summary>
        /// The later of the two timestamps: created at 10:00 and modified at 09:00 gives 10:00.
        /// </summary>
        public DateTimeOffset UtcDateTime => DateCreated > DateModified ? DateCreated : DateModified;

        public TimedObject(T o, DateTimeOffset creationTime, DateTimeOffset modificationTime, bool isAvailable)
        {
            Object = o;
            DateCreated = creationTime;
            DateModified = modificationTime;
            IsAvailable = isAvailable;
        }

        /// <summary>
        /// Copies each field from another instance.
        /// </summary>
        public TimedObject(TimedObject<T> from)
        {
            Object = from.Object;
            DateCreated = from.DateCreated;
            DateModified = from.DateModified;
            IsAvailable = from.IsAvailable;
        }

        #region Utility Functions
        protected static DateTimeOffset GetCurrentDateTime() => DateTimeOffset.UtcNow;
        protected static string Combine(string a, string b) => Legacy.CombinePaths(a, b);
        protected static string GetDirectoryName(string p) => Legacy.GetDirectoryName(p);
        protected static string GetFileExtension(string p) => Legacy.GetExtension(p);
        protected static string GetFileName(string p) => Legacy.GetFileName(p);
        protected static string GetFileNameWithoutExtension(string p) => Legacy.GetFileNameWithoutExtension(p);

        /// <summary>
        /// Each letter found anywhere in the string, ignoring case, sets its flag. Normal is added
        /// only when none of r, a, h, s, c or t appear, and before d is checked, so "d" yields
        /// Normal|Directory while "rd" yields ReadOnly|Directory. Other characters, such as '-',
        /// are ignored.
        /// </summary>
        public static FileAttributes ComputeIOAttributes(string attr)
        {
            FileAttributes attrs = FileAttributes.None;

            if (attr.IndexOf("r", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.ReadOnly;
            if (attr.IndexOf("a", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Archive;
            if (attr.IndexOf("h", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Hidden;
            if (attr.IndexOf("s", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.System;
            if (attr.IndexOf("c", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Compressed;
            if (attr.IndexOf("t", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Temporary;
            if (attrs == FileAttributes.None) attrs |= FileAttributes.Normal;
            if (attr.IndexOf("d", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Directory;

            return attrs;
        }

        /// <summary>
        /// Always seven characters in the order r, a, h, s, c, t, d, with '-' for each missing
        /// flag: ReadOnly|Directory gives "r-----d".
        /// </summary>
        public static string ComputeString(FileAttributes attr)
        {
            string attrs = string.Empty;

            attrs += attr.HasFlag(FileAttributes.ReadOnly) ? 'r' : '-';
            attrs += attr.HasFlag(FileAttributes.Archive) ? 'a' : '-';
            attrs += attr.HasFlag(FileAttributes.Hidden) ? 'h' : '-';
            attrs += attr.HasFlag(FileAttributes.System) ? 's' : '-';
            attrs += attr.HasFlag(FileAttributes.Compressed) ? 'c' : '-';
            attrs += attr.HasFlag(FileAttributes.Temporary) ? 't' : '-';
            attrs += attr.HasFlag(FileAttributes.Directory) ? 'd' : '-';
            return attrs;
        }

        /// <summary>
        /// Same parsing rules as ComputeIOAttributes, but only r, a, t and d are read; h, s and c
        /// are ignored.
        /// </summary>
        public static Windows.Storage.FileAttributes ComputeUWPAttributes(string attr)
        {
            Windows.Storage.FileAttributes attrs = 0x0;

            if (attr.IndexOf("r", StringComparison.OrdinalIgnoreCase) != -1) attrs |= Windows.Storage.FileAttributes.ReadOnly;
            if (attr.IndexOf("a", StringComparison.OrdinalIgnoreCase) != -1) attrs |= Windows.Storage.FileAttributes.Archive;
            if (attr.IndexOf("t", StringComparison.OrdinalIgnoreCase) != -1) attrs |= Windows.Storage.FileAttributes.Temporary;
            if (attrs == 0) attrs |= Windows.Storage.FileAttributes.Normal;
            if (attr.IndexOf("d", StringComparison.OrdinalIgnoreCase) != -1) attrs |= Windows.Storage.FileAttributes.Directory;

            return attrs;
        }

        /// <summary>
        /// Four characters in the order r, a, t, d, so hidden, system and compressed are not
        /// represented.
        /// </summary>
        public static string ComputeString(Windows.Storage.FileAttributes attr)
        {
            string attrs = string.Empty;

            attrs += attr.HasFlag(Windows.Storage.FileAttributes.ReadOnly) ? 'r' : '-';
            attrs += attr.HasFlag(Windows.Storage.FileAttributes.Archive) ? 'a' : '-';
            attrs += attr.HasFlag(Windows.Storage.FileAttributes.Temporary) ? 't' : '-';
            attrs += attr.HasFlag(Windows.Storage.FileAttributes.Directory) ? 'd' : '-';
            return attrs;
        }
        #endregion
    }
}
