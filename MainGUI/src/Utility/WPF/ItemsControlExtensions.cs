/*
 * Scrolls a WPF items control so that the container of one of its items shows: either brought just
 * into view, or centred in the first ScrollViewer found by a depth-first search of the control's
 * visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValbeVio.MainGUI.Utility.WPF
{
    /// <summary>Scrolling an items control to one of its items.</summary>
    public static class ItemsControlExtensions
    {
        /// <summary>Brings the item's container into view (nothing when it has none yet).</summary>
        public static void ScrollIntoView(this ItemsControl control, object item)
        {
            // ContainerFromItem gives null while the item has no generated container (for example
            // one virtualized off screen), so the call then does nothing.
            var container = control.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container != null)
                container.BringIntoView();
        }

        /// <summary>Scrolls so the item's container sits in the middle of the control's scroll viewer.</summary>
        public static void ScrollToCenterOfView(this ItemsControl control, object item)
        {
            var container = control.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
                return;
            // The search starts at the control's children, so the control itself is not tested.
            ScrollViewer viewer = FindScrollViewer(control);
            if (viewer == null)
            {
                container.BringIntoView();
                return;
            }
            // p is the container's top-left relative to the viewport; adding the current offset
            // gives content coordinates. Example: VerticalOffset 100, p.Y 300, viewport 200,
            // container 20 gives 100 + 300 - 90 = 310, leaving 90 above and 90 below the
            // container.
            Point p = container.TransformToAncestor(viewer).Transform(new Point(0, 0));
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + p.X - (viewer.ViewportWidth - container.ActualWidth) / 2);
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + p.Y - (viewer.ViewportHeight - container.ActualHeight) / 2);
        }

        private static ScrollViewer FindScrollViewer(DependencyObject root)
        {
            // Each child's whole subtree is searched before its next sibling, and null comes back
            // when the tree holds no ScrollViewer.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                ScrollViewer found = child as ScrollViewer ?? FindScrollViewer(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
