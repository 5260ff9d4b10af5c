/*
 * Code-behind for the person register grid that forwards keyboard and mouse input to
 * PersonRegisterViewViewModel. Enter in the search box runs a search. A right-click makes the row
 * under the pointer the selected item. Delete pressed on a cell deletes the selected person.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.PersonRegisterView
{
    /// <summary>
    /// Interaction logic for PersonRegisterView.xaml
    /// </summary>
    public partial class PersonRegisterView : UserControl, IView
    {
        public PersonRegisterView()
        {
            InitializeComponent();
            (DataContext as PersonRegisterViewViewModel)?.Init(SearchTextBox);
        }

        private void SearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (DataContext as PersonRegisterViewViewModel)?.OnSearchButtonPress();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its cell, focuses the cell, then
        /// continues up to the row and selects that row's item. Later right-click handling then
        /// sees the clicked person as the selection.
        /// </summary>
        private void DataGridControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // Clicks outside any cell, such as on a column header or empty grid space, leave the
            // selection unchanged.
            if (dep == null)
            {
                return;
            }

            if (dep is DataGridCell)
            {
                ((DataGridCell)dep).Focus();

                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                DataGridRow row = dep as DataGridRow;

                dataGrid.SelectedItem = row.DataContext;
            }
        }

        private void dataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The key must come from a cell, matched by type name. Delete pressed while a cell's
            // editing control has focus therefore does not delete the person.
            if (e.Key == Key.Delete && e.OriginalSource != null && e.OriginalSource.GetType().Name == "DataGridCell")
            {
                (DataContext as PersonRegisterViewViewModel)?.OnDeletePerson();
                e.Handled = true;
            }
        }
    }
}
