using System;
using System.Collections.Generic;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Turns an EState into its icon glyph (target type string) or its brush (target type Brush):
    /// a check mark, a warning sign, an error sign or an info sign, none for None and Undefined.
    /// The brushes are the theme's status colours, read again by SetTheme when the theme changes.
    /// </summary>
    public partial class StateIconConverter : IValueConverter
    {
        private static readonly Dictionary<EState, Brush> Brushes = new();

        private static readonly Dictionary<EState, string> Glyphs = new()
        {
            { EState.Success, "\uE73E" },
            { EState.Warning, "\uE7BA" },
            { EState.Error, "\uEA39" },
            { EState.Info, "\uE946" },
        };

        private static readonly Dictionary<EState, (string Resource, Windows.UI.Color Fallback)> BrushResources = new()
        {
            { EState.Success, ("SystemFillColorSuccessBrush", Colors.Green) },
            { EState.Warning, ("SystemFillColorCautionBrush", Colors.Orange) },
            { EState.Error, ("SystemFillColorCriticalBrush", Colors.Red) },
            { EState.Info, ("SystemFillColorAttentionBrush", Colors.SteelBlue) },
        };

        /// <summary>Reads the status brushes of the current theme.</summary>
        public static void SetTheme()
        {
            lock (Brushes)
            {
                Brushes.Clear();
                foreach (var (state, (resource, fallback)) in BrushResources)
                {
                    Brushes[state] = Application.Current?.Resources.TryGetValue(resource, out var brush) == true && brush is Brush b
                        ? b
                        : new SolidColorBrush(fallback);
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var state = value is EState s ? s : EState.None;
            if (targetType == typeof(Brush))
            {
                lock (Brushes)
                {
                    if (Brushes.Count == 0) SetTheme();
                    return Brushes.TryGetValue(state, out var brush) ? brush : null;
                }
            }
            return Glyphs.TryGetValue(state, out var glyph) ? glyph : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language) => throw new NotSupportedException();
    }

    /// <summary>The state icon for 12 pixel icons.</summary>
    public class StateIconConverter12 : StateIconConverter
    {
    }

    /// <summary>The state icon for 22 pixel icons.</summary>
    public class StateIconConverter22 : StateIconConverter
    {
    }
}
