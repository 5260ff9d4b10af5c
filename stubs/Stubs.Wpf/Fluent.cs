// Stand-in for the ribbon control library (Fluent, XAML namespace urn:fluent-ribbon): the window
// type that Shell.xaml uses and the popup dismissal that the menu view calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    /// <summary>The main window; here a plain WPF window.</summary>
    public class RibbonWindow : Window
    {
    }

    public enum DismissPopupMode
    {
        Always
    }

    public enum DismissPopupReason
    {
        Undefined
    }

    public static class PopupService
    {
        /// <summary>
        /// Closes the nearest open context menu or popup that holds the sender, found by walking
        /// up the visual tree and, where that ends (the root inside a popup), the logical tree.
        /// </summary>
        public static void RaiseDismissPopupEvent(object sender, DismissPopupMode mode, DismissPopupReason reason)
        {
            var current = sender as DependencyObject;
            while (current != null)
            {
                if (current is ContextMenu menu && menu.IsOpen)
                {
                    menu.IsOpen = false;
                    return;
                }
                if (current is Popup popup && popup.IsOpen)
                {
                    popup.IsOpen = false;
                    return;
                }
                var visualParent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = visualParent ?? LogicalTreeHelper.GetParent(current);
            }
        }
    }
}
