// Stand-in for CommunityToolkit.WinUI (not served): the visual tree helpers the code calls.
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace CommunityToolkit.WinUI
{
    public static class DependencyObjectExtensions
    {
        /// <summary>The first descendant of type T, breadth first, or null.</summary>
        public static T FindDescendant<T>(this DependencyObject element) where T : class
            => element.FindChildren().OfType<T>().FirstOrDefault();
    
        /// <summary>All descendants in the visual tree, breadth first.</summary>
        public static IEnumerable<DependencyObject> FindChildren(this DependencyObject element)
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
                    yield return child;
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>The first descendant element with the given name, or null.</summary>
        public static FrameworkElement FindChild(this DependencyObject element, string name, StringComparison comparisonType = StringComparison.Ordinal)
        {
            foreach (var child in element.FindChildren())
            {
                if (child is FrameworkElement fe && string.Equals(fe.Name, name, comparisonType)) return fe;
            }
            return null;
        }
    }
}
