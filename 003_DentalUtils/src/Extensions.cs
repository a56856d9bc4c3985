using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils
{
    /// <summary>
    /// Helpers shared across the program: text, conversions between the program's own enums and the
    /// Windows ones, task combinators, collection edits made on the UI thread, and safe swapping of
    /// disposable members.
    /// </summary>
    public static partial class Extensions
    {
        #region Text

        /// <summary>
        /// The longest start that every name shares: "mat1", "mat2" give "mat"; an empty name gives
        /// "".
        /// </summary>
        public static string GetCommonRoot(this string[] names)
        {
            if (names.Length == 0)
                return string.Empty;
            var root = names[0] ?? string.Empty;
            foreach (var name in names)
            {
                var n = name ?? string.Empty;
                var i = 0;
                while (i < root.Length && i < n.Length && root[i] == n[i])
                    i++;
                root = root[..i];
            }
            return root;
        }

        /// <summary>
        /// Group 1 is everything before a final parenthesised run of digits, group 2 is that
        /// "(digits)" part including the parentheses. The digits must run to the end of the name.
        /// </summary>
        private static readonly Regex UniqueNameMatcher = new("^(.*)(\\([0-9]+\\))$");

        /// <summary>
        /// Bumps a trailing "(n)" counter or appends " (2)". Example: "scan" becomes "scan (2)",
        /// then "scan (3)"; "scan(7)" becomes "scan(8)". The space before the parenthesis is kept
        /// inside group 1, so the existing spacing is preserved.
        /// </summary>
        public static string PatchName(string name) {
            // "" and "abc" are possible
            var m = UniqueNameMatcher.Match(name);

            if (m.Success) {
                // has a trailing " (nn)" part
                var groups = m.Groups;

                string main = groups[1].Value;
                string suffix = groups[2].Value;
                // Strips the opening and closing parenthesis from group 2 before parsing. The
                // regex guarantees at least one digit, but a very long digit run does not fit in
                // an int and Convert.ToInt32 throws.
                int num = Convert.ToInt32(suffix.Substring(1, suffix.Length - 2));

                name = main + '(' + (num + 1).ToString() + ')';
            } else {
                // just patch name
                name += " (2)";
            }

            return name;
        }

        /// <summary>
        /// The lines of the text, split at "\r\n", "\n" or "\r"; empty lines are left out, so an
        /// empty text gives an empty list.
        /// </summary>
        public static List<string> SplitToLines(this string text)
            => (text ?? string.Empty).Split(["\r\n", "\n", "\r"], StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>The lines joined with Environment.NewLine.</summary>
        public static string JoinToText(this IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        /// <summary>A copy of the array that shares no storage with it.</summary>
        public static T[] ToArrayCopy<T>(this T[] array) => (T[])array.Clone();

        /// <summary>
        /// Drops trailing zeros after the decimal separator, and the separator itself when nothing
        /// is left after it: "1.5000" gives "1.5", "2.0000" gives "2". Text without a separator is
        /// returned as it is.
        /// </summary>
        public static string TrimNumber(this string number)
        {
            if (string.IsNullOrEmpty(number)) return number;
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (!number.Contains(separator)) return number;
            return number.TrimEnd('0').TrimEnd(separator.ToCharArray());
        }

        /// <summary>
        /// A language key in the form used for the resource folders: "de_de" or "DE-de" gives
        /// "de-DE"; a key without region is lower-cased.
        /// </summary>
        public static string NormalizeLanguageKey(this string languageKey)
        {
            if (string.IsNullOrEmpty(languageKey)) return languageKey;
            var parts = languageKey.Replace('_', '-').Split('-');
            return parts.Length == 1
                ? parts[0].ToLowerInvariant()
                : parts[0].ToLowerInvariant() + "-" + string.Join("-", parts.Skip(1)).ToUpperInvariant();
        }

        public static string EncodeBase64(this string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        public static string DecodeBase64(this string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        /// <summary>
        /// The regular expression for a file wildcard: "*" matches any run of characters, "?" one
        /// character, everything else literally, over the whole name.
        /// </summary>
        public static string WildCardToRegular(string value)
            => "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";

        /// <summary>The wildcard as a case-insensitive regular expression, see WildCardToRegular.</summary>
        public static Regex WildCardToRegex(this string wildCard) => new(WildCardToRegular(wildCard), RegexOptions.IgnoreCase);

        /// <summary>
        /// A colour from "#RRGGBB" or "#AARRGGBB" (the "#" may be left out); null when the text is
        /// not such a colour.
        /// </summary>
        public static Windows.UI.Color? ToColor(this string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return null;
            var s = hex.Trim().TrimStart('#');
            if (s.Length == 6) s = "FF" + s;
            if (s.Length != 8 || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb)) return null;
            return Windows.UI.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>True when no entity already carries the name, compared ignoring case.</summary>
        public static bool IsUnique<T>(this string name, IEnumerable<T> entities, Func<T, string> getName)
            => !entities.Any(e => string.Equals(getName(e), name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The name itself when it is unique among the entities, otherwise the name followed by the
        /// first free number in brackets: "Name (2)", "Name (3)", ...
        /// </summary>
        public static string GenUniqueName<T>(this string name, IEnumerable<T> entities, Func<T, string> getName)
        {
            var list = entities.ToList();
            if (name.IsUnique(list, getName)) return name;
            for (var i = 2; ; i++)
            {
                var candidate = $"{name} ({i})";
                if (candidate.IsUnique(list, getName)) return candidate;
            }
        }

        /// <summary>
        /// The path made from the name when isFree accepts it, otherwise the path made from the name
        /// followed by the first free number in brackets: "Name (2)", "Name (3)", ...
        /// </summary>
        public static string GenUniqueName(this string name, Func<string, string> makePath, Func<string, bool> isFree)
        {
            var path = makePath(name);
            for (var i = 2; !isFree(path); i++)
                path = makePath($"{name} ({i})");
            return path;
        }

        #endregion

        #region JSON and XML

        public static string StringifyJson<T>(this T data) => JsonConvert.SerializeObject(data);

        public static T UnStringifyJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>Fills the existing object from the JSON token.</summary>
        public static void Populate(this Newtonsoft.Json.Linq.JToken token, object target)
        {
            using var reader = token.CreateReader();
            JsonSerializer.CreateDefault().Populate(reader, target);
        }

        /// <summary>The object as XML text read back; null or empty text gives default(T).</summary>
        public static T FromXMLString<T>(this string xml)
        {
            if (string.IsNullOrEmpty(xml)) return default;
            using var reader = new StringReader(xml);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>The object written as XML with default writer settings, see below.</summary>
        public static byte[] AsXMLBytesArray<T>(this T data, UnicodeEncoding encoding, bool withBom)
            => data.AsXMLBytesArray(new XmlWriterSettings(), encoding, withBom);

        /// <summary>
        /// The object written as XML in the given encoding (with byte order mark when withBom is
        /// set), e.g. for writing it to a file.
        /// </summary>
        public static byte[] AsXMLBytesArray<T>(this T data, XmlWriterSettings settings, UnicodeEncoding encoding, bool withBom)
        {
            settings.Encoding = encoding switch
            {
                UnicodeEncoding.Utf16LE => new System.Text.UnicodeEncoding(false, withBom),
                UnicodeEncoding.Utf16BE => new System.Text.UnicodeEncoding(true, withBom),
                _ => new UTF8Encoding(withBom),
            };
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, settings))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
            }
            return stream.ToArray();
        }

        #endregion

        #region Conversions

        /// <summary>The type, then its base type, and so on up to object.</summary>
        public static IEnumerable<Type> GetTypeHierarchy(this Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                yield return t;
        }

        /// <summary>The encoding name the file helpers take: "utf8", "utf16le" or "utf16be".</summary>
        public static string SetEncoding(this UnicodeEncoding encoding) => encoding switch
        {
            UnicodeEncoding.Utf16LE => "utf16le",
            UnicodeEncoding.Utf16BE => "utf16be",
            _ => "utf8",
        };

        public static Windows.Storage.Streams.UnicodeEncoding Cvt(this UnicodeEncoding e) => ByName<Windows.Storage.Streams.UnicodeEncoding>(e);
        public static Windows.Storage.CreationCollisionOption Cvt(this Core.IO.CreationCollisionOption e) => ByName<Windows.Storage.CreationCollisionOption>(e);
        public static Windows.Storage.NameCollisionOption Cvt(this Core.IO.NameCollisionOption e) => ByName<Windows.Storage.NameCollisionOption>(e);
        public static Windows.Storage.Search.FolderDepth Cvt(this Core.IO.FolderDepth e) => ByName<Windows.Storage.Search.FolderDepth>(e);
        public static Windows.Storage.StorageDeleteOption Cvt(this Core.IO.StorageDeleteOption e) => ByName<Windows.Storage.StorageDeleteOption>(e);
        public static Windows.Storage.Pickers.PickerLocationId Cvt(this Core.IO.PickerLocationId e) => ByName<Windows.Storage.Pickers.PickerLocationId>(e);
        public static Windows.Storage.Pickers.PickerViewMode Cvt(this Core.IO.PickerViewMode e) => ByName<Windows.Storage.Pickers.PickerViewMode>(e);
        public static Windows.Storage.KnownLibraryId Cvt(this Core.IO.KnownLibraryId e) => ByName<Windows.Storage.KnownLibraryId>(e);

        /// <summary>The member of TOut with the same name; the enums mirror each other by name.</summary>
        internal static TOut ByName<TOut>(Enum e) where TOut : struct, Enum => Enum.Parse<TOut>(e.ToString());

        #endregion

        #region Tasks

        /// <summary>Waits for the tasks that are not null.</summary>
        public static Task WhenAllNonNull(this IEnumerable<Task> tasks) => Task.WhenAll(tasks.Where(t => t != null));

        /// <summary>Waits for the tasks that are not null and returns their results in order.</summary>
        public static Task<T[]> WhenAllNonNull<T>(this IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks.Where(t => t != null));

        /// <summary>
        /// Runs the action on every item at once and waits for all of them; a single item is
        /// awaited directly. When after is given it runs once each item's action has finished.
        /// </summary>
        public static async Task WhenAllOptimizedAsync<T>(this IEnumerable<T> items, Func<T, Task> action, Func<Task>? after = null)
        {
            var list = items as IList<T> ?? items.ToList();
            if (list.Count == 0) return;
            if (list.Count == 1)
            {
                await action(list[0]);
                if (after != null) await after();
                return;
            }
            await Task.WhenAll(list.Select(async item =>
            {
                await action(item);
                if (after != null) await after();
            }));
        }

        /// <summary>
        /// Like WhenAllOptimizedAsync, for pairs: the action gets each item with the item of the
        /// second list at the same position.
        /// </summary>
        public static Task WhenAllOptimizedAsync<T1, T2>(this IEnumerable<T1> items, IEnumerable<T2> others, Func<T1, T2, Task> action, Func<Task>? after = null)
            => items.Zip(others).WhenAllOptimizedAsync(pair => action(pair.First, pair.Second), after);

        /// <summary>Runs the function on every item at once and returns the results in item order.</summary>
        public static async Task<TOut[]> WhenAllOptimizedAsync<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, Task<TOut>> func)
        {
            var list = items as IList<TIn> ?? items.ToList();
            if (list.Count == 1) return new[] { await func(list[0]) };
            return await Task.WhenAll(list.Select(func));
        }

        #endregion

        #region Collections

        /// <summary>
        /// The arrays that get gives for the items, one after the other in one array: points give
        /// X, Y, Z, X, Y, Z, ...
        /// </summary>
        public static TOut[] CombineUniformIntoArray<T, TOut>(this IEnumerable<T> items, Func<T, TOut[]> get)
            => items.SelectMany(get).ToArray();

        /// <summary>Cuts the items into runs of n and makes one result of each run.</summary>
        public static TOut[] SplitByIntoArray<T, TOut>(this IEnumerable<T> items, int n, Func<T[], TOut> make)
            => items.Chunk(n).Select(make).ToArray();

        public static T[][] SplitByIntoArray<T>(this IEnumerable<T> items, int n) => items.SplitByIntoArray(n, c => c);

        /// <summary>Lets a null-conditional call be awaited: a null task is a completed one.</summary>
        public static Task AwaitIfNonNull(this Task? task) => task ?? Task.CompletedTask;

        /// <summary>Sets the value under the key; an entry whose key differs only in case is replaced.</summary>
        public static void AddOrReplaceNoCase<T>(this IDictionary<string, T> dict, string key, T value)
        {
            var existing = dict.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            if (existing != null) dict.Remove(existing);
            dict[key] = value;
        }

        /// <summary>The builder's text; empty for no builder.</summary>
        public static string ToSafeString(this StringBuilder? sb) => sb?.ToString() ?? string.Empty;

        /// <summary>Stores the value into the dependency property.</summary>
        public static void Set<T>(this Microsoft.UI.Xaml.DependencyObject @this, Microsoft.UI.Xaml.DependencyProperty property, T value)
            => @this.SetValue(property, value);

        /// <summary>The index of the first item the predicate accepts; -1 when there is none.</summary>
        public static int IndexOf<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (predicate(list[i])) return i;
            }
            return -1;
        }

        /// <summary>Sets the value under the key, adding it when missing.</summary>
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;

        /// <summary>A comparison that orders by the key the selector gives.</summary>
        public static Comparison<T> Comparer<T, TKey>(Func<T, TKey> key) where TKey : IComparable<TKey>
            => (a, b) => key(a).CompareTo(key(b));

        /// <summary>A snapshot of the collection, taken on the UI thread.</summary>
        public static Task<List<T>> FromUIAsync<T>(this IEnumerable<T> collection) => AsyncTasks.RunInUIAsync(() => collection.ToList());

        public static void UIAdd<T>(this ICollection<T> collection, T item) => AsyncTasks.RunInUI(() => collection.Add(item));
        /// <summary>Adds the item on the UI thread unless the check finds an equal one; true when it was added.</summary>
        public static Task<bool> UIAddAsync<T>(this ICollection<T> collection, T item, Func<T, T, bool>? check = null)
            => AsyncTasks.RunInUIAsync(() =>
            {
                if (check != null && collection.Any(existing => check(existing, item))) return false;
                collection.Add(item);
                return true;
            });

        /// <summary>
        /// Adds the items on the UI thread; with replaceExisting the collection is emptied first,
        /// and with a check an item is only added when no existing item is found equal to it. The
        /// whole change is made in one go on the UI thread (asBatch or not). A null list adds
        /// nothing.
        /// </summary>
        public static void UIAddRange<T>(this ICollection<T> collection, IEnumerable<T>? items, bool replaceExisting = false, Func<T, T, bool>? check = null, bool asBatch = false)
            => AsyncTasks.RunInUI(() => AddRange(collection, items, replaceExisting, check));

        public static Task UIAddRangeAsync<T>(this ICollection<T> collection, IEnumerable<T>? items, bool replaceExisting = false, bool asBatch = false)
            => AsyncTasks.RunInUIAsync(() => AddRange(collection, items, replaceExisting, null));

        private static void AddRange<T>(ICollection<T> collection, IEnumerable<T>? items, bool replaceExisting, Func<T, T, bool>? check)
        {
            var list = items?.ToList() ?? new List<T>();
            if (replaceExisting) collection.Clear();
            foreach (var item in list)
            {
                if (check == null || !collection.Any(existing => check(existing, item))) collection.Add(item);
            }
        }

        public static void UIClear<T>(this ICollection<T> collection) => AsyncTasks.RunInUI(collection.Clear);
        public static Task UIClearAsync<T>(this ICollection<T> collection) => AsyncTasks.RunInUIAsync(collection.Clear);

        public static void UIRemove<T>(this ICollection<T> collection, T item) => AsyncTasks.RunInUI(() => collection.Remove(item));
        public static Task<bool> UIRemoveAsync<T>(this ICollection<T> collection, T item) => AsyncTasks.RunInUIAsync(() => collection.Remove(item));

        /// <summary>
        /// Removes, on the UI thread, every item the criterion picks (it gets the item, its index
        /// and the count) and returns them; with disposeIfDeleted they are disposed too.
        /// </summary>
        public static Task<List<T>> UIRemoveAllAsync<T>(this IList<T> collection, Func<T, int, int, bool> criterion, bool disposeIfDeleted = false)
            => AsyncTasks.RunInUIAsync(() =>
            {
                var removed = new List<T>();
                var count = collection.Count;
                for (var i = count - 1; i >= 0; i--)
                {
                    if (!criterion(collection[i], i, count)) continue;
                    removed.Insert(0, collection[i]);
                    collection.RemoveAt(i);
                }
                if (disposeIfDeleted) foreach (var item in removed) (item as IDisposable)?.Dispose();
                return removed;
            });

        /// <summary>Removes the last item on the UI thread and returns it (default when empty).</summary>
        public static Task<T> UIRemoveLastAsync<T>(this IList<T> collection, bool disposeIfDeleted = false)
            => AsyncTasks.RunInUIAsync(() =>
            {
                if (collection.Count == 0) return default(T);
                var last = collection[^1];
                collection.RemoveAt(collection.Count - 1);
                if (disposeIfDeleted) (last as IDisposable)?.Dispose();
                return last;
            });

        /// <summary>Replaces the first item that matches with the new one; false when none matched.</summary>
        public static bool UIReplace<T>(this IList<T> collection, Func<T, bool> match, T item)
            => AsyncTasks.RunInUI(() => ReplaceFirst(collection, match, item));

        public static Task<bool> UIReplaceAsync<T>(this IList<T> collection, Func<T, bool> match, T item)
            => AsyncTasks.RunInUIAsync(() => ReplaceFirst(collection, match, item));

        /// <summary>Replaces the item that the check finds equal to the new one, or adds the new one.</summary>
        public static Task UIAddOrUpdateAsync<T>(this IList<T> collection, T item, Func<T, T, bool> same)
            => AsyncTasks.RunInUIAsync(() =>
            {
                if (!ReplaceFirst(collection, existing => same(existing, item), item)) collection.Add(item);
            });

        private static bool ReplaceFirst<T>(IList<T> collection, Func<T, bool> match, T item)
        {
            for (var i = 0; i < collection.Count; i++)
            {
                if (!match(collection[i])) continue;
                collection[i] = item;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes the collection hold the data, in the order of the data, matched by key: an item
        /// already there stays and is updated in place through sync(incoming, existing), which
        /// tells whether it changed anything (without sync the new instance replaces it); missing
        /// items are inserted and
        /// items not in the data are removed (and disposed with disposeRemoved), unless
        /// keepDisposed keeps them. onChange runs when anything changed. Returns whether anything
        /// changed.
        /// </summary>
        public static bool SyncCollectionWithData<T, TKey>(this IList<T> collection, IEnumerable<T> data, Func<T, TKey> key,
            Func<T, T, bool>? sync = null, Action? onChange = null, bool keepDisposed = false, bool disposeRemoved = false)
        {
            var target = data?.ToList() ?? new List<T>();
            var changed = false;
            var keys = new HashSet<TKey>(target.Select(key));
            if (!keepDisposed)
            {
                for (var i = collection.Count - 1; i >= 0; i--)
                {
                    var item = collection[i];
                    if (keys.Contains(key(item))) continue;
                    collection.RemoveAt(i);
                    if (disposeRemoved) (item as IDisposable)?.Dispose();
                    changed = true;
                }
            }
            for (var i = 0; i < target.Count; i++)
            {
                var found = -1;
                for (var j = 0; j < collection.Count; j++)
                    if (EqualityComparer<TKey>.Default.Equals(key(collection[j]), key(target[i]))) { found = j; break; }

                if (found >= 0)
                {
                    var existing = collection[found];
                    if (sync != null)
                    {
                        changed |= sync(target[i], existing);
                    }
                    else if (!ReferenceEquals(existing, target[i]))
                    {
                        collection[found] = target[i];
                        changed = true;
                    }
                    var position = Math.Min(i, collection.Count - 1);
                    if (found != position)
                    {
                        var moved = collection[found];
                        collection.RemoveAt(found);
                        collection.Insert(position, moved);
                        changed = true;
                    }
                }
                else
                {
                    collection.Insert(Math.Min(i, collection.Count), target[i]);
                    changed = true;
                }
            }
            if (changed) onChange?.Invoke();
            return changed;
        }

        /// <summary>The same, with noSync replacing matched items instead of updating them in place.</summary>
        public static bool SyncCollectionWithData<T, TKey>(this IList<T> collection, IEnumerable<T> data, Func<T, TKey> key,
            Action? onCollectionChange, bool noSync = false, bool disposeRemoved = false) where T : IPropertyChanged
            => collection.SyncCollectionWithData(data, key, noSync ? null : (incoming, existing) => incoming.FullCopyTo(existing), onCollectionChange, false, disposeRemoved);

        public static Task<bool> SyncCollectionWithDataAsync<T, TKey>(this IList<T> collection, IEnumerable<T> data, Func<T, TKey> key,
            Func<T, T, bool>? sync = null, Action? onChange = null, bool keepDisposed = false, bool disposeRemoved = false)
            => AsyncTasks.RunInUIAsync(() => collection.SyncCollectionWithData(data, key, sync, onChange, keepDisposed, disposeRemoved));

        public static Task<bool> SyncCollectionWithDataAsync<T, TKey>(this IList<T> collection, IEnumerable<T> data, Func<T, TKey> key,
            Action? onCollectionChange, bool noSync = false, bool disposeRemoved = false) where T : IPropertyChanged
            => AsyncTasks.RunInUIAsync(() => collection.SyncCollectionWithData(data, key, onCollectionChange, noSync, disposeRemoved));

        #endregion

        #region Disposal

        /// <summary>Takes the value out of the field, leaving the new value, and returns the old one.</summary>
        public static T Exchange<T>(ref T field, T value) where T : class => Interlocked.Exchange(ref field, value);

        /// <summary>Disposes the value held in the field and clears the field.</summary>
        public static void SafeDispose<T>(ref T field) where T : class, IDisposable => Interlocked.Exchange(ref field, null)?.Dispose();

        /// <summary>Puts the new value in the field and disposes the old one.</summary>
        public static void SafeReplace<T>(ref T field, T value) where T : class, IDisposable
        {
            var old = Interlocked.Exchange(ref field, value);
            if (!ReferenceEquals(old, value)) old?.Dispose();
        }

        /// <summary>Disposes the value held in the field and clears the field.</summary>
        public static Task SafeDisposeAsync<T>(ref T field) where T : class, Core.IAsyncDisposable
            => Interlocked.Exchange(ref field, null)?.DisposeAsync() ?? Task.CompletedTask;

        /// <summary>Puts the new value in the field and disposes the old one.</summary>
        public static Task SafeReplaceAsync<T>(ref T field, T value) where T : class, Core.IAsyncDisposable
        {
            var old = Interlocked.Exchange(ref field, value);
            return ReferenceEquals(old, value) || old == null ? Task.CompletedTask : old.DisposeAsync();
        }

        #endregion

        #region Properties

        /// <summary>Constructor arguments for a text property that holds an empty text instead of null.</summary>
        public static UIPropertyCA<string> UINotNullString() => new((value, _) => value ?? string.Empty, string.Empty);

        /// <summary>Links the two properties both ways, so each lists the other as linked.</summary>
        public static void AddLinkedProperty<T>(IPropertyByType<T> property, IProperty linked)
        {
            property.Links.Add(linked);
            linked.Links.Add(property);
        }

        /// <summary>The tags held in a text property, separated by ";"; none for an empty text.</summary>
        public static string[] GetTagsProperty(this UIPropertyC<string> property)
            => (property.Value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>Stores the tags in the text property, separated by ";".</summary>
        public static void SetTagsProperty(this UIPropertyC<string> property, string[] tags)
            => property.Set(tags == null ? null : string.Join(";", tags));

        /// <summary>A name made from the current date and time, e.g. "2024-05-17 14-03-22".</summary>
        public static string GenerateDefaultName() => DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);

        #endregion

        #region Shell

        /// <summary>
        /// Runs the command while a dialog with the title, the text and a Cancel button is shown, and
        /// closes the dialog when the command ends. The command gets the dialog (null until it is
        /// built) to show its progress in, and a token that is cancelled once the user closes the
        /// dialog. Returns the command's result.
        /// </summary>
        public static async Task<T> CancelableCommandDialogAsync<T>(MVVM.DialogID? dialogID, string title, string content,
            Func<Func<Microsoft.UI.Xaml.Controls.ContentDialog?>, CancellationToken, Task<T>> command)
        {
            var cts = new CancellationTokenSource();
            var done = false;
            Microsoft.UI.Xaml.Controls.ContentDialog? dialog = null;
            var closed = AsyncTasks.ShowDialogAsync(() =>
            {
                dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
                {
                    Title = title,
                    Content = content,
                    CloseButtonText = Resources.GetString("Cancel"),
                };
                // A command that ended before its dialog came up closes it at once.
                dialog.Opened += (d, _) =>
                {
                    if (Volatile.Read(ref done))
                        d.Hide();
                };
                return dialog;
            }, dialogID);
            _ = closed.ContinueWith(_ => cts.Cancel(), TaskScheduler.Default);
            try
            {
                return await command(() => dialog, cts.Token);
            }
            finally
            {
                Volatile.Write(ref done, true);
                AsyncTasks.RunInUINoWait(() => dialog?.Hide());
            }
        }

        /// <summary>
        /// Makes the colour the app's accent: every brush and control that reads SystemAccentColor
        /// takes it. Runs on the UI thread.
        /// </summary>
        public static void SetAppAccentColor(Windows.UI.Color color)
            => Microsoft.UI.Xaml.Application.Current.Resources["SystemAccentColor"] = color;

        /// <summary>Opens the address with the program the system has for it (browser, mail, ...).</summary>
        public static async Task<bool> LaunchURIAsync(this Uri uri) => await Windows.System.Launcher.LaunchUriAsync(uri);

        public static Task<bool> LaunchURIAsync(this string uri) => new Uri(uri).LaunchURIAsync();

        /// <summary>Puts the text on the clipboard.</summary>
        public static void CopyToClipboard(this string text)
        {
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text ?? string.Empty);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }

        /// <summary>
        /// The translated name of an enum value, from the resource "&lt;EnumType&gt;_&lt;Value&gt;";
        /// the value's own name when there is no such resource.
        /// </summary>
        public static string GetDisplayName<T>(this T value) where T : struct, Enum
        {
            var text = Resources.GetString(typeof(T).Name + "_" + value);
            return string.IsNullOrEmpty(text) ? value.ToString() : text;
        }

        #endregion

        #region Dates

        /// <summary>The date (midnight) of the last given weekday on or before the day.</summary>
        public static DateTime StartOfWeek(this DateTime day, DayOfWeek startOfWeek)
        {
            var diff = (7 + (day.DayOfWeek - startOfWeek)) % 7;
            return day.AddDays(-diff).Date;
        }

        #endregion
    }
}
