/*
 * Asks where a read card goes: to the results (finish) or to the start. Closing the window
 * without a choice counts as the start.
 */
using System.Windows;

namespace EResultsLite.Views.TabSelectionForm
{
    public partial class TabSelectionForm
    {
        public bool ResultsTabSelected { get; private set; }

        public TabSelectionForm()
        {
            InitializeComponent();
        }

        private void ToFinishButton_Click(object sender, RoutedEventArgs e)
        {
            ResultsTabSelected = true;
            Close();
        }

        private void ToStartButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
