/*
 * Shows a tip until the user asks not to see it again. The caller names the bool user setting
 * that remembers this; the tick turns that setting off when the dialog closes.
 */
using EResultsLite.Properties;
using System.Windows;

namespace EResultsLite.Views.TipDialog
{
    public partial class TipDialog
    {
        private readonly string _dontShowAgainProperty;

        public TipDialog(string tipText, string dontShowAgainProperty)
        {
            InitializeComponent();
            this.tipText.Text = tipText;
            _dontShowAgainProperty = dontShowAgainProperty;
        }

        /// <summary>
        /// A setting that does not exist, or is not a bool, never hides the tip.
        /// </summary>
        public bool TipShouldBeShown()
        {
            return !(typeof(Settings).GetProperty(_dontShowAgainProperty ?? string.Empty)?.GetValue(Settings.Default) is false);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var property = typeof(Settings).GetProperty(_dontShowAgainProperty ?? string.Empty);
            if (dontShowAgain.IsChecked == true && property?.PropertyType == typeof(bool))
            {
                property.SetValue(Settings.Default, false);
                Settings.Default.Save();
            }
            Close();
        }
    }
}
