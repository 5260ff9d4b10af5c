/*
 * Code-behind for the new-result dialog, which takes its view model from DataContext. One
 * constructor serves a read punch card; the other serves a copied person with a preset course
 * name. The values wait in fields until Loaded, when ShowAsync fills the view model. The window
 * then focuses a control, or closes itself if loading failed. OK and Cancel go through the dialog
 * service's yes/no confirmation before saving or closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EResults.CardDataManagement.Model;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.NewResultWindow
{
    public partial class NewResultWindow : IView
    {
        private readonly CardData _cardData;
        private readonly DTO.Person _copyPerson;
        private readonly string _predefinedCourse;
        private readonly IQueryDialogService _queryDialogService;

        public NewResultWindow(CardData cardData, IQueryDialogService queryDialogService)
        {
            InitializeComponent();
            _cardData = cardData;
            _queryDialogService = queryDialogService;
        }

        public NewResultWindow(DTO.Person copyPerson, string predefinedCourse, IQueryDialogService queryDialogService)
        {
            InitializeComponent();
            _copyPerson = copyPerson;
            _predefinedCourse = predefinedCourse;
            _queryDialogService = queryDialogService;
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the value instead of adding to it.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((TextBox) sender).SelectAll();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as NewResultWindowViewModel;

            if (vm == null)
            {
                return;
            }

            // ShowAsync returns false after it logs and reports an unexpected error, so the window
            // closes instead of showing a half-filled form.
            var show = await vm.ShowAsync(_cardData, _copyPerson, _predefinedCourse);

            if (show)
            {
                if (_cardData != null)
                {
                    PersonListBox.Focus();
                }
                else
                {
                    NameTextBox.Focus();
                }
            }
            else
            {
                this.Close();
            }
        }

        private async void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as NewResultWindowViewModel;

            if (vm == null)
            {
                return;
            }

            // A competitor who already has a result status needs a yes/no confirmation, and the
            // save runs in the callback. In both paths the window closes only when the save
            // reports success.
            if (vm.ConfirmSave())
            {
                _queryDialogService.YesNoConfirm(Properties.Resources.ConfirmNewResult, async () =>
                {
                    var saveOk = await vm.SaveAsync();

                    if (saveOk)
                    {
                        Close();
                    }
                });
            }

            else if (await vm.SaveAsync())
            {
                Close();
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes only after the operator confirms.
            _queryDialogService.YesNoConfirm(Properties.Resources.ConfirmNewResultCancel, () => Close());
        }
    }
}
