/*
 * Turns a resource name, taken from the bound value or else from the converter parameter, into a
 * Brush (ThemeConverter1) or a Color (ThemeConverter2) from the application resources, and
 * ThemeConverter combines the two. Both converters cut off any text from the first "#", treat an
 * empty name or "Transparent" as fully transparent, and return red when nothing usable is found.
 * GetResource does the lookup. It tries "Fixed" plus the name in a dictionary, then the plain name
 * in that dictionary's theme dictionary for the current RequestedTheme, then the plain name in the
 * dictionary itself. It then repeats the same order in each merged dictionary.
 */
using System;
using Dental.Utils.Core.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Dental.Utils.Converters
{
    /// <summary>
    /// Use for Brush parameters
    /// </summary>
    public class ThemeConverter1 : OneWayConverter<object, Brush>
    {
        private const string CommentSymbol = "#";
        private const string TransparentThemeResource = "Transparent";
        private const string FixedPrefix = "Fixed";

        /// <summary>
        /// Shared instances, so every transparent or failed lookup returns the same brush object.
        /// </summary>
        private static readonly Brush TransparentBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        private static readonly Brush ErrorBrush = new SolidColorBrush(Microsoft.UI.Colors.Red);

        public override Brush SetImpl(object value, object parameter)
        {
            // A string value wins over the parameter, and a non-string value falls back to the
            // parameter.
            var s = value as string ?? parameter as string ?? string.Empty;
            
            if (string.IsNullOrWhiteSpace(s))
            {
                return TransparentBrush;
            }
            
            int i = s.IndexOf(CommentSymbol, StringComparison.OrdinalIgnoreCase);
            
            if (i != -1)
            {
                // Everything before the first "#" is kept untrimmed, so "Accent#header" becomes
                // "Accent" but "Accent #x" becomes "Accent " with its trailing space.
                s = s.Substring(0, i);
            }
            
            // The match ignores case, so "transparent" also skips the resource lookup.
            if (string.Equals(s, TransparentThemeResource, StringComparison.OrdinalIgnoreCase) )
            {
                return TransparentBrush;
            }
            
            // For "Accent" this gives "FixedAccent", which is looked up before "Accent" itself.
            var rName = FixedPrefix + s;

            if (ThemeConverter.GetResource(Application.Current.Resources, rName, s, out object o))
            {
                if (o is Brush b)
                {
                    // The resource brush is returned as stored, not copied.
                    return b;
                }
                
                if (o is Color color)
                {
                    // A Color resource is wrapped in a new brush on each call.
                    return new SolidColorBrush(color);
                }
            }

            // A missing key and a resource of any other type both end here.
            return ErrorBrush;
        }
    }

    /// <summary>
    /// Use for Color parameters
    /// </summary>
    public class ThemeConverter2 : OneWayConverter<object, Color>
    {
        private const string CommentSymbol = "#";
        private const string TransparentThemeResource = "Transparent";
        private const string FixedPrefix = "Fixed";

        private static readonly Color TransparentColor = Color.FromArgb(0, 0, 0, 0);
        private static readonly Color ErrorColor = Microsoft.UI.Colors.Red;

        public override Color SetImpl(object value, object parameter)
        {
            var s = value as string ?? parameter as string ?? string.Empty;
            
            if (string.IsNullOrWhiteSpace(s))
            {
                return TransparentColor;
            }
            
            int i = s.IndexOf(CommentSymbol, StringComparison.OrdinalIgnoreCase);
            
            if (i != -1)
            {
                s = s.Substring(0, i);
            }

            if (string.Equals(s, TransparentThemeResource, StringComparison.OrdinalIgnoreCase))
            {
                return TransparentColor;
            }
            
            var rName = FixedPrefix + s;

            // Same name handling and lookup as ThemeConverter1.
            if (ThemeConverter.GetResource(Application.Current.Resources, rName, s, out object o))
            {
                if (o is Color color)
                {
                    return color;
                }

                // Only a SolidColorBrush has a single color to return; other brush types fall
                // through to ErrorColor.
                if (o is SolidColorBrush brush)
                {
                    return brush.Color;
                }
            }

            return ErrorColor;
        }
    }

    /// <summary>
    /// Converts a <see cref="ResourceDictionary"/> resource for current <see cref="Application.RequestedTheme"/> to one of this types:
    /// <see cref="Brush"/>, <see cref="Color"/>
    /// </summary>
    public class ThemeConverter : CompositeConverter
    {
        public ThemeConverter() :
            base(new ThemeConverter1(), new ThemeConverter2())
        { }

        /// <summary>
        /// Looks up a resource, also in the theme and merged dictionaries
        /// </summary>
        /// <param name="dict">The dictionary to search</param>
        /// <param name="fixedName">"Fixed" + <paramref name="freeName"/></param>
        /// <param name="freeName">A color name</param>
        /// <param name="o">The resource found</param>
        /// <returns>True if the resource was found</returns>
        public static bool GetResource(ResourceDictionary dict, string fixedName, string freeName, out object o)
        {
            // A "Fixed" key in this dictionary is found before any theme-specific entry, so it
            // stays the same across themes.
            if (dict.ContainsKey(fixedName))
            {
                o = dict[fixedName];
                return true;
            }
            
            // The theme dictionary key is the enum name of RequestedTheme, such as "Light" or
            // "Dark". Only the plain name is searched there, never the "Fixed" one.
            if (dict.ThemeDictionaries.TryGetValue(Application.Current.RequestedTheme.ToString(), out object themeObj)
                && themeObj is ResourceDictionary themeDict && themeDict.ContainsKey(freeName))
            {
                o = themeDict[freeName];
                return true;
            }
            
            if (dict.ContainsKey(freeName))
            {
                o = dict[freeName];
                return true;
            }
            
            // The search is depth-first, and the first merged dictionary that holds a match wins.
            foreach (ResourceDictionary dictMerged in dict.MergedDictionaries)
            {
                if (GetResource(dictMerged, fixedName, freeName, out o))
                {
                    return true;
                }
            }

            // The out value is null whenever false is returned.
            o = null;
            
            return false;
        }
    }
}
