/*
 * Prompt window that asks for free text under a title given by the caller. After it closes, the
 * caller reads EnteredText, or reads Cancelled when the Cancel button was used.
 */
using System.Windows;
using System.Windows.Input;

namespace EResultsLite.Views.QueryForms
{
    /// <summary>
    /// Interaction logic for TextQueryWindow.xaml
    /// </summary>
    public partial class TextQueryWindow
    {
        public string EnteredText { get; private set; }

        public bool Cancelled { get; private set; }

        public TextQueryWindow(string title)
        {
            InitializeComponent();
            Title = title;
            content.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            EnteredText = content.Text;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            Close();
        }

        /// <summary>
        /// Return in the text box does the same as OK, and marking the event handled stops it from
        /// routing further.
        /// </summary>
        private void Content_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                EnteredText = content.Text;
                Close();
            }
        }
    }
}
