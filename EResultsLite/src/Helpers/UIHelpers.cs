/*
 * Static WPF helpers for walking element trees: finding an ancestor of a given type, pushing bound
 * values back to their sources across a subtree, and finding the element of a type at a point.
 * TryFindParent relies on GetParentObject for each step up, and TryFindFromPoint hit-tests and
 * then hands off to TryFindParent.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace EResultsLite.Helpers
{
    public static class UIHelpers
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="child">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null
        /// reference is being returned.</returns>
        public static T TryFindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Content elements are not visuals, so their parent is tried through ContentOperations and
        /// then FrameworkContentElement.Parent; every other object goes to VisualTreeHelper.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }

            //if it's not a ContentElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Walks the element and each visual descendant depth-first, calling UpdateSource on any
        /// binding of the listed properties, so values in controls reach the source even when the
        /// binding would not push them itself; unbound properties are skipped.
        /// </summary>
        public static void UpdateBindingSources(DependencyObject obj, params DependencyProperty[] properties)
        {
            foreach (DependencyProperty dp in properties)
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(obj, dp);
                if (binding != null) { binding.UpdateSource(); }
            }

            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                UpdateBindingSources(VisualTreeHelper.GetChild(obj, i), properties);
            }
        }

        public static T TryFindFromPoint<T>(UIElement reference, Point point)
    where T : DependencyObject
        {
            // The point is relative to reference. A hit on the wanted type returns at once;
            // otherwise the search climbs from the hit element, and a miss returns null.
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null) return null;
            else if (element is T) return (T)element;
            else return TryFindParent<T>(element);
        }
    }
}
