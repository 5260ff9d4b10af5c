/*
 * Code-behind for the ribbon menu view, whose buttons and check boxes all share one click handler.
 */
using System.Windows;
using System.Windows.Controls;
using Fluent;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.MenuView
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : UserControl, IView
    {
        public MenuView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // Dismissal mode Always closes the popup holding the clicked item after any click.
            PopupService.RaiseDismissPopupEvent(sender, DismissPopupMode.Always, DismissPopupReason.Undefined);
        }
    }
}
