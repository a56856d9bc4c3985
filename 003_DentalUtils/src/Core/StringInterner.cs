/*
 * Returns the runtime's pooled instance for equal strings, so duplicates share one object; null
 * and empty pass through unchanged.
 */
namespace Dental.Utils.Core
{
    [Singleton]
    public class StringInterner
    {
        public static StringInterner Instance { get; } = new();

        public StringInterner()
        {
        }

        public string Intern(string value)
        {
            return string.IsNullOrEmpty(value) ? value : string.Intern(value);
        }
    }
}
