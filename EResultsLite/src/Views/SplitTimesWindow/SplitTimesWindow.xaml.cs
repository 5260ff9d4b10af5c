/*
 * Shows one competitor's split times in a window. The competitor id given to the constructor is
 * kept until the window has loaded. At that point the view model gets a callback that reads the
 * edit grid's selected row, and is then asked to load that competitor's data. The bottom button
 * only closes the window.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Helpers;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using Common = EResultsLite.Common;
using EResultsLite.Common.Logger;

namespace EResultsLite.Views.SplitTimesWindow
{
    public partial class SplitTimesWindow : Window, IView
    {
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        private readonly Guid _competitorId;

        public SplitTimesWindow(Guid competitorId)
        {
            InitializeComponent();
            _competitorId = competitorId; 
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SplitTimesWindowViewModel;
            // The view model never touches the grid directly. Its add and delete commands read the
            // current row only through this callback.
            viewModel.SetEditGridSelectedIndexQuery(GetEditGridSelectedIndex);
            viewModel?.Show(_competitorId);
        }
         
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private int GetEditGridSelectedIndex()
        {
            return EditGrid.SelectedIndex;
        }
    }
}
