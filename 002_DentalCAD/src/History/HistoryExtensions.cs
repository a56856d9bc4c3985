/*
 * Extension methods that read typed values out of a RestoreToolStateMessage's OptionalData string
 * dictionary, choosing a parser by the message's OldHistoryFormat flag. Old-format messages ignore
 * the caller's parser and use a JSON reader picked per key, while new-format messages pass the
 * caller's parser through to the dictionary's own ParseSafely overloads. A null message, or
 * OptionalData that is not a Dictionary<string, string>, leaves the out value at its starting
 * default.
 */
using Dental.Utils;
using Dental.CAD.Messages;
using Dental.VisLib;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Dental.Utils.JSONUtils;

namespace Dental.CAD.History
{
    public static class HistoryExtensions
    {
        /// <summary>
        /// Reads the key as an enum name, falling back to eDentalObject.Null when the message or
        /// its data is missing; only a non-null result from an old-format message is run through
        /// Migrate.
        /// </summary>
        public static void ParseSafelyAndMigrate(this RestoreToolStateMessage e, string key, out eDentalObject value, eDentalObject defaultValue = default(eDentalObject))
        {
            var v = eDentalObject.Null;

            var dictionary = e?.OptionalData;

            if (dictionary != null)
            {
                dictionary.ParseSafely(key, out v, eDentalObject.Null, s => s.AsEnum<eDentalObject>());
            }

            if (!v.IsNull())
            {
                if ((e?.OldHistoryFormat ?? false)) { v = v.Migrate(); }
            }

            value = v;
        }

        /// <summary>
        /// Keys containing "json" in any letter case, such as "ModelJson", get a null parser; any
        /// other key is read as a JSON document with Newtonsoft's VersionConverter, which maps
        /// System.Version to and from strings.
        /// </summary>
        private static Func<string, T> GetOldFormatReaderC<T>(string key) where T : class
            => key.IndexOf("json", StringComparison.OrdinalIgnoreCase) != -1 ? null : new Func<string, T>(s => JsonConvert.DeserializeObject<T>(s, new VersionConverter()));

        private static Func<string, T?> GetOldFormatReaderS<T>(string key) where T : struct
            => key.IndexOf("json", StringComparison.OrdinalIgnoreCase) != -1 ? null : new Func<string, T?>(s => JsonConvert.DeserializeObject<T>(s, new VersionConverter()));

        public static void ParseSafely<T>(this RestoreToolStateMessage e, string key, out T value, Func<string, T> parser = null) where T : class
        {
            value = default(T);

            if ((e?.OldHistoryFormat ?? false))
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, GetOldFormatReaderC<T>(key));
            }
            else
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, parser);
            }
        }

        public static void ParseSafely<T>(this RestoreToolStateMessage e, string key, out T? value, Func<string, T?> parser = null) where T : struct
        {
            value = default(T?);
            if ((e?.OldHistoryFormat ?? false))
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, GetOldFormatReaderS<T>(key));
            }
            else
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, parser);
            }
        }

        /// <summary>
        /// Unlike the nullable overload, the value starts at defaultValue and the dictionary
        /// overload receives it as well, so without a dictionary the result is defaultValue rather
        /// than null.
        /// </summary>
        public static void ParseSafely<T>(this RestoreToolStateMessage e, string key, out T value, T defaultValue, Func<string, T?> parser = null) where T : struct
        {
            value = defaultValue;
            if ((e?.OldHistoryFormat ?? false))
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, defaultValue, GetOldFormatReaderS<T>(key));
            }
            else
            {
                if (e?.OptionalData is Dictionary<string, string> d)
                    d.ParseSafely(key, out value, defaultValue, parser);
            }
        }
    }
}
