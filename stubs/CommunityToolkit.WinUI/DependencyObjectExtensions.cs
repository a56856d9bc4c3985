// Stand-in for CommunityToolkit.WinUI (not served): the visual tree helpers the code calls.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace CommunityToolkit.WinUI
{
    public static class DependencyObjectExtensions
    {
        /// <summary>The first descendant of type T, breadth first, or null.</summary>
        public static T FindDescendant<T>(this DependencyObject element) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T match) return match;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
