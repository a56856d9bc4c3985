using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Purpose: Provides the ability to centralize Regex related activities.
    /// </summary>
    public class RegexUtilities
    {
        private static bool invalid;

        /// <summary>
        /// Not thread-safe: the static invalid flag is shared between concurrent calls.
        /// </summary>
        public static bool IsValidEmail(string strIn)
        {
            // Reset on every call because DomainMapper only ever sets it to true.
            invalid = false;

            if (string.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                // Converts the domain after "@" to its IDN ASCII form before matching, so Unicode
                // domains can pass the ASCII-only pattern.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper,
                    RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            if (invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The pattern is anchored at both ends, so the whole input must match.
                return Regex.IsMatch(strIn,
                    @"^([A-Z0-9._%+-]+@[A-Z0-9.-]+)\z", RegexOptions.IgnoreCase,
                    TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idnMapping = new();

            string domainName = match.Groups[2].Value;

            try
            {
                domainName = idnMapping.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                // A domain IdnMapping rejects marks the whole address as invalid.
                invalid = true;
            }

            return match.Groups[1].Value + domainName;
        }
    }
}
