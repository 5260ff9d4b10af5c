/*
 * Connects keyboard and mouse input on the entry screen to the view model. The free-text, name and
 * card boxes each feed a search whose matches show in a pop-up list. Down moves focus into that
 * list, and Return or a left click there selects the current match and moves focus to the add
 * button. Return in a detail field asks the view model to add the entry, and Escape in the name or
 * card box closes its pop-up. Each call goes through DataContext cast to AddViewViewModel, so
 * nothing happens when the DataContext is another type.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.StartView.AddView
{
    /// <summary>
    /// Interaction logic for AddView.xaml
    /// </summary>
    public partial class AddView : UserControl, IView
    {
        public AddView()
        {
            InitializeComponent();
            
            // The view model gets each search box so it can run its searches on them. If
            // DataContext is not an AddViewViewModel at this point, none of the three init calls
            // run.
            AddViewViewModel viewModel = DataContext as AddViewViewModel;
            viewModel?.Init(SearchTextBox);
            viewModel?.InitNameSearch(PersonNameTextBox);
            viewModel?.InitCardSearch(PersonCardTextBox);
        }
        
        /// <summary>
        /// The grid style attaches this to every TextBox in the details grid, including the name
        /// and card boxes. Entering any field closes both pop-ups, and selecting all the text lets
        /// typing replace the old value.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AddViewViewModel viewModel = DataContext as AddViewViewModel;
            viewModel?.CloseByCardList();
            viewModel?.CloseByNameList();
            
            ((TextBox)sender).SelectAll();
        }
        
        /// <summary>
        /// Shared by the combo box, check box and button styles. These are not TextBoxes, so the
        /// SelectAll cast is left out here.
        /// </summary>
        private void GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AddViewViewModel viewModel = DataContext as AddViewViewModel;
            viewModel?.CloseByCardList();
            viewModel?.CloseByNameList();
        }
        
        private void FoundPersonsList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectCurrentPerson();
            }
        }

        private void FoundPersonsByNameList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectCurrentPersonFromByNamePopup();
            }
        }
        
        private void FoundPersonsByCardList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectCurrentPersonFromByCardPopup();
            }
        }
        
        /// <summary>
        /// No button or item check is made: any left-button release inside the list selects
        /// whatever item is current.
        /// </summary>
        private void FoundPersonsList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
                SelectCurrentPerson();
        }
        
        private void FoundPersonsByNameList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectCurrentPersonFromByNamePopup();
        }
        
        private void FoundPersonsByCardList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectCurrentPersonFromByCardPopup();
        }
        
        private void SelectCurrentPerson()
        {
            (DataContext as AddViewViewModel)?.SelectCurrentPerson();
            // Only the free-text path clears its box after a pick. The name and card boxes keep
            // their text.
            SearchTextBox.Text = "";
            AddPersonButton.Focus();
        }
       
        private void SelectCurrentPersonFromByNamePopup()
        {
            (DataContext as AddViewViewModel)?.SelectCurrentPersonFromByNamePopup();
            AddPersonButton.Focus();
        }
        
        private void SelectCurrentPersonFromByCardPopup()
        {
            (DataContext as AddViewViewModel)?.SelectCurrentPersonFromByCardPopup();
            AddPersonButton.Focus();
        }
        
        /// <summary>
        /// Selecting index 0 and focusing its item container moves keyboard focus into the pop-up
        /// list, where arrow keys and Return then act on the items.
        /// </summary>
        private void SearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (FoundPersonsList.HasItems)
                {
                    FoundPersonsList.SelectedIndex = 0;
                    ((ListBoxItem) FoundPersonsList.ItemContainerGenerator.ContainerFromItem(FoundPersonsList.SelectedItem))
                        .Focus();
                }
            }
        }
        
        private void NameTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (FoundPersonsByNameList.HasItems)
                {
                    FoundPersonsByNameList.SelectedIndex = 0;
                    ((ListBoxItem) FoundPersonsByNameList.ItemContainerGenerator.ContainerFromItem(FoundPersonsByNameList.SelectedItem))
                        .Focus();
                }
                
                // Returning here keeps Down from reaching the Return and Escape checks.
                return;
            }

            // Return in the name box adds the entry directly instead of picking from the pop-up.
            if (e.Key == Key.Return)
            {
                (DataContext as AddViewViewModel)?.OnAddButtonPress();
                // Marks the key as handled so later handlers on the event route skip it.
                e.Handled = true;
                return;
            }
            
            if (e.Key == Key.Escape)
            {
                (DataContext as AddViewViewModel)?.CloseByNameList();
                e.Handled = true;
                return;
            }
        }
        
        private void CardTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (FoundPersonsByCardList.HasItems)
                {
                    FoundPersonsByCardList.SelectedIndex = 0;
                    ((ListBoxItem) FoundPersonsByCardList.ItemContainerGenerator.ContainerFromItem(FoundPersonsByCardList.SelectedItem))
                        .Focus();
                }

                return;
            }

            if (e.Key == Key.Return)
            {
                (DataContext as AddViewViewModel)?.OnAddButtonPress();
                e.Handled = true;
                return;
            }
            
            if (e.Key == Key.Escape)
            {
                (DataContext as AddViewViewModel)?.CloseByCardList();
                e.Handled = true;
                return;
            }
        }
        
        /// <summary>
        /// Shared by the unnamed text box and the combo box, where Return alone triggers the add.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (DataContext as AddViewViewModel)?.OnAddButtonPress();
                e.Handled = true;
                return;
            }
        }
    }
}
