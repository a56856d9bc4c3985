/*
 * Matches a property's displayed value against search text from an ISearchHost. Every query part
 * must occur in the value's string form, ignoring case and nonspacing marks. The Search* helpers
 * read a value through AttachToSearchHost, so a property or collection is attached only when its
 * value is actually read.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Dental.Utils.MVVM.SearchHost
{
    public static class SearchHostExtensions
    {
        public static bool MatchSearch<T>(this IPropertyByType<T> prop, ISearchHost host)
        {
            bool result = false;
            // A host that does not support queries makes every property fail to match.
            if (host.CheckQuerySupport())
            {
                string[] queries = host.GetQueryParts();
                // No query parts means everything matches, and the value is never read, so the
                // property is not attached.
                if (queries == null || queries.Length == 0)
                {
                    result = true;
                }
                else
                {
                    T value = SearchValue(prop, host);
                    string? svalue = value is string ? value as string : value?.ToString();
                    // A null value, or one whose string form is empty, never matches a non-empty
                    // query.
                    if (string.IsNullOrEmpty(svalue))
                    {
                        result = false;
                    }
                    else
                    {
                        // IgnoreNonSpace drops combining marks. For example, the value "Crème
                        // Brûlée" with queries ["creme", "BRU"] matches because each part is
                        // found. Adding "tart" makes it fail.
                        result = queries.All(query => (CultureInfo.InvariantCulture.CompareInfo.IndexOf(svalue, query, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace)) != -1);
                    }
                }
            }
            return result;
        }


        public static bool MatchSearch<T>(this IPropertyByType<T> prop, ISearchHost host, string s)
        {
            bool result = false;
            // Like the no-query case above, an empty s matches without reading or attaching the
            // property.
            if (string.IsNullOrEmpty(s))
            {
                result = true;
            }
            else
            {
                T value = SearchValue(prop, host);
                string? svalue = value is string ? value as string : value?.ToString();
                if (string.IsNullOrEmpty(svalue))
                {
                    result = false;
                }
                else
                {
                    result = ((CultureInfo.InvariantCulture.CompareInfo.IndexOf(svalue, s, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace)) != -1);
                }

            }
            return result;
        }

        public static T SearchValue<T>(this IPropertyByType<T> prop, ISearchHost host)
        {
            host?.AttachToSearchHost(prop);
            // A null prop yields default(T). The host attachment still happens first.
            return prop != null ? prop.ReadonlyValue : default;
        }

        public static T? SearchValueOrNull<T>(this IPropertyByType<T> prop, ISearchHost host) where T : struct
        {
            host?.AttachToSearchHost(prop);
            return prop == null ? default(T?) : prop.ReadonlyValue;
        }

        public static ObservableCollection<T> SearchCollection<T>(this ObservableCollection<T> coll, ISearchHost host)
        {
            host?.AttachToSearchHost(coll);
            return coll;
        }
    }
}
