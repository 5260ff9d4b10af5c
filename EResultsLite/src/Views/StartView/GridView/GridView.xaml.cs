/*
 * Handles the participant table's mouse, keyboard and sorting events. A right-click walks up the
 * visual tree from the clicked element to its cell and then its row, and makes that row's item the
 * selection. Releasing Delete on a cell asks the view model to delete. Sorting on the registration
 * time column installs a date comparer. The logger and event aggregator come from the view model
 * when the control loads, and the subscription made there scrolls the grid to its selection when a
 * change is published for the start tab.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections;
using EResultsLite.DTO;
using System.Windows;
using System.Windows.Data;
using EResultsLite.Common.Logger;
using Prism.Events;
using EResultsLite.Events;
using System.Reflection;
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using Prism.Services.Dialogs;
using EResults.UtilityClasses;

namespace EResultsLite.Views.StartView.GridView
{
    /// <summary>
    /// Interaction logic for GridView.xaml
    /// </summary>
    public partial class GridView : UserControl, IView
    {
        private IEventAggregator _eventAggregator;

        private ILogger _logger;

        public GridView()
        {
            InitializeComponent();
        }

        private void DataGridControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the parents from the clicked element. A click outside any cell, such as on
            // a header or empty space, reaches null and returns without touching the selection.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return;
            }

            if (dep is DataGridCell)
            {
                DataGridCell cell = dep as DataGridCell;

                cell.Focus();

                // The search continues from the cell because a cell sits inside its row, and the
                // row's DataContext is the bound item that becomes SelectedItem.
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
            if (e.Key == Key.Delete)
            {
                // paranoiding
                if (e.OriginalSource != null && e.OriginalSource.GetType().Name == "DataGridCell")
                {
                    (DataContext as GridViewViewModel)?.OnPersonDelete();
                }
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnSelectedChanged(string na)
        {
            if (dataGrid != null && dataGrid.SelectedItem != null)
            {
                try
                {
                    // Any exception from scrolling is swallowed, which leaves the selection as it
                    // was.
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
                catch
                {
                }
            }
        }

        private void GridViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the view is shown, and the subscription made on the
            // first load still holds, so it is made only once.
            GridViewViewModel context = DataContext as GridViewViewModel;
            if (context == null || _eventAggregator != null)
            {
                return;
            }
            _logger = context.GetLogger();
            _eventAggregator = context.GetEventAggregator();
            // Only a payload equal to "StartTab" passes the filter, and delivery on the UI thread
            // lets ScrollIntoView touch the grid. The false argument means the aggregator does not
            // keep the delegate alive.
            _eventAggregator.GetEvent<SelectedChangedEvent>().Subscribe(delegate(string na)
            {
                OnSelectedChanged(na);
            }, ThreadOption.UIThread, false, (string tab) => tab == "StartTab");
        }

        public class DateTimeSort : IComparer
        {
            private bool _direction;

            public DateTimeSort(bool direction)
            {
                _direction = direction;
            }

            public int Compare(Object x, Object y)
            {
                // Both items must be Person objects whose RegistrationTime parses as a date in the
                // current culture; otherwise the exception reaches the Sorting handler's catch.
                Person xs = x as Person;
                Person ys = y as Person;

                DateTime xt = DateTime.Parse(xs.RegistrationTime);
                DateTime yt = DateTime.Parse(ys.RegistrationTime);

                // With direction true, 10:00 against 11:00 gives CompareTo -1, which is kept, so
                // the earlier time comes first. With false the result becomes 1 and the order is
                // newest first.
                return (_direction ? 1 : -1) * xt.CompareTo(yt);
            }
        }

        private void dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column != null && e.Column.SortMemberPath == "RegistrationTime")
            {
                try
                {
                    // If ItemsSource is not a ListCollectionView, cv is null and the resulting
                    // exception is logged.
                    ListCollectionView cv = (sender as DataGrid).ItemsSource as ListCollectionView;

                    // The column's current direction decides the next one. Ascending turns
                    // descending, while no direction or Descending turns ascending, so the first
                    // click sorts oldest first.
                    if (e.Column.SortDirection == ListSortDirection.Ascending)
                    {
                        cv.CustomSort = new DateTimeSort(false);
                        e.Column.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        cv.CustomSort = new DateTimeSort(true);
                        e.Column.SortDirection = ListSortDirection.Ascending;
                    }

                    // Marking the event handled stops the grid's default sort from replacing the
                    // custom comparer.
                    e.Handled = true;
                }
                catch (Exception ex)
                {
                    // _logger is assigned only in the Loaded handler.
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                }
            }
        }
    }
}
