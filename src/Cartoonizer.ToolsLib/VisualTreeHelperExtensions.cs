using System.Windows;
using System.Windows.Media;

namespace Cartoonizer.ToolsLib
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// Walks up the visual tree from child and returns the first T, or null when there is none.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
