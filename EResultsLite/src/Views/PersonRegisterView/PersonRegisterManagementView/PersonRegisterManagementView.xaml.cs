/*
 * Code-behind for the person register management view; it only loads its XAML and implements
 * Prism's IView.
 */
using System.Windows.Controls;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.PersonRegisterView.PersonRegisterManagementView
{
    /// <summary>
    /// Interaction logic for PersonRegisterManagementView.xaml
    /// </summary>
    public partial class PersonRegisterManagementView : UserControl, IView
    {
        public PersonRegisterManagementView()
        {
            InitializeComponent();
        }
    }
}
