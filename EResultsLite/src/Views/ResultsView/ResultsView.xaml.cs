/*
 * Code-behind for the results grid. A right click selects the row under the pointer, and the
 * Delete key pressed on a cell asks the view model to delete the selected result. On its first
 * load it gets the event aggregator from the view model and subscribes on the UI thread. A new
 * card result focuses the grid. Focus and selection-changed events whose payload is "ResultsTab"
 * focus the grid or scroll the selected item into view.
 */
using Prism.Events;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EResultsLite.Common.Model;
using EResultsLite.Services;
using EResultsLite.Properties;
using Microsoft.Win32;
using EResultsLite.DTO;
using EResultsLite.Events;

namespace EResultsLite.Views.ResultsView
{
    public partial class ResultsView : UserControl, IView
    {
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        private IEventAggregator _eventAggregator;

        public ResultsView()
        {
            InitializeComponent();
        }

        private void DataGridControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the enclosing cell. If there is
            // none, the click was outside any cell and is ignored.
            DependencyObject source = (DependencyObject)e.OriginalSource;
            while (source != null && !(source is DataGridCell))
                source = VisualTreeHelper.GetParent(source);

            if (source == null)
                return;

            if (source is DataGridCell)
            {
                (source as DataGridCell).Focus();
                // The cell is focused, then the walk continues up to its row. Making that row's
                // item the selection means a right click selects the row, as a left click would.
                while (source != null && !(source is DataGridRow))
                    source = VisualTreeHelper.GetParent(source);

                DataGridRow dgr = source as DataGridRow;
                DataGrid.SelectedItem = dgr.DataContext; // This will select the right row
            }
        }

        private void dataGrid_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The check compares the type name as a string, so any class named DataGridCell
            // matches. Delete pressed while a text box inside a cell has focus does not match,
            // because the original source is then the text box.
            if (e.Key == Key.Delete && e.OriginalSource != null
                && e.OriginalSource.GetType().Name == "DataGridCell")
            {
                (DataContext as ResultsViewViewModel)?.OnResultDelete();
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the view is shown, and the subscriptions made on the
            // first load still hold, so they are made only once.
            var viewModel = DataContext as ResultsViewViewModel;
            if (viewModel == null || _eventAggregator != null)
                return;

            _eventAggregator = viewModel.GetEventAggregator();

            // ThreadOption.UIThread delivers the event on the UI thread, so the handler may touch
            // the grid even if the event is published from another thread.
            _eventAggregator.GetEvent<NewCardResultEvent>().Subscribe(tmp => DataGrid.Focus(), ThreadOption.UIThread);

            // The false argument makes the subscription weak, and the predicate lets through only
            // events whose payload is "ResultsTab".
            _eventAggregator.GetEvent<FocusEvent>().Subscribe(tmp => DataGrid.Focus(), ThreadOption.UIThread, false, tab => tab == "ResultsTab");

            _eventAggregator.GetEvent<SelectedChangedEvent>().Subscribe(na => OnSelectedChanged(na), ThreadOption.UIThread, false, tab => tab == "ResultsTab");
        }

        /// <summary>
        /// The payload is not used here. The method only scrolls the current selection into view
        /// when the grid and a selected item exist.
        /// </summary>
        private void OnSelectedChanged(string na)
        {
            if (DataGrid != null && DataGrid.SelectedItem != null)
            {
                try
                {
                    // Any exception from ScrollIntoView is caught and discarded, so a failed
                    // scroll leaves the grid and selection as they were.
                    DataGrid.ScrollIntoView(DataGrid.SelectedItem);
                }
                catch
                {
                    // ignore
                }
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

    }
}
