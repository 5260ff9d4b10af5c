/*
 * Dialog that collects the path of an IOF XML result file and an optional finish control number.
 * After the window closes, the caller reads SelectedFilePath, FinnishControlNumber and Cancelled.
 * The path can be typed or picked with a Windows Forms file dialog, and both values are only set
 * by the OK button.
 */
using System.Windows;
using Microsoft.Win32;

namespace EResultsLite.Views.QueryForms
{
    /// <summary>
    /// Interaction logic for IofImportWindow.xaml
    /// </summary>
    public partial class IofImportWindow
    {
        public string SelectedFilePath { get; private set; }

        /// <summary>
        /// Stays null when the box is blank or not a whole number: "31" gives 31, while "31a"
        /// leaves it null.
        /// </summary>
        public int? FinnishControlNumber { get; private set; }

        public bool Cancelled { get; private set; }

        public IofImportWindow()
        {
            InitializeComponent();

            FilePathTextBox.Focus();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using var fd = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "IOF (*.xml)|*.xml",
                Multiselect = false
            };

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FilePathTextBox.Text = fd.FileName;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {

            // Trimmed so spaces around a typed or pasted path are dropped; no check is made here
            // that the file exists.
            SelectedFilePath = FilePathTextBox.Text?.Trim();

            if (!string.IsNullOrWhiteSpace(FinnishLineTextBox.Text) &&
                int.TryParse(FinnishLineTextBox.Text.Trim(), out var finishControl))
            {
                FinnishControlNumber = finishControl;
            }

            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            Close();
        }
    }
}
