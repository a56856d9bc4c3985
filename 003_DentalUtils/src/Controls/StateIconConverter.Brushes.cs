/*
 * Gives code the success, warning and error brushes as solid brushes, filling the shared brush
 * table through SetTheme under its lock when it is still empty.
 */
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls
{
    public partial class StateIconConverter
    {
        /// <summary>The theme's status brushes, for code that colours a state itself.</summary>
        public static SolidColorBrush SuccessBrush => BrushOf(EState.Success);
        public static SolidColorBrush WarningBrush => BrushOf(EState.Warning);
        public static SolidColorBrush ErrorBrush => BrushOf(EState.Error);

        private static SolidColorBrush BrushOf(EState state)
        {
            lock (Brushes)
            {
                if (Brushes.Count == 0) SetTheme();
                // A theme brush of another kind, such as a gradient, is replaced by a new solid
                // brush of the state's fallback colour.
                return Brushes[state] as SolidColorBrush ?? new SolidColorBrush(BrushResources[state].Fallback);
            }
        }
    }
}
