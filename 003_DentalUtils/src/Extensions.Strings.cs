namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>The resource text for this id, as Resources.GetString gives it.</summary>
        public static string GetString(this string resource) => Resources.GetString(resource);

        /// <summary>The resource text for this id, filled with the values.</summary>
        public static string GetString(this string resource, params object[] values) => Resources.GetString(resource, values);
    }
}
