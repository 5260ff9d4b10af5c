/*
 * Code-behind that loads the view's XAML and hands the password box's text to the view model,
 * since a password box offers no binding.
 */
using System.Windows.Controls;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.MobileView
{
    /// <summary>
    /// Interaction logic for MobileView.xaml
    /// </summary>

    public partial class MobileView : IView
    {
        public MobileView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            ((MobileViewViewModel)DataContext).Password = passwordBox.Password;
        }
    }
}
