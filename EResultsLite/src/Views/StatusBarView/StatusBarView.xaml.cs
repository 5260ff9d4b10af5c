/*
 * Code-behind of the status bar; its view model comes through Prism's IView.
 */
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Controls;

namespace EResultsLite.Views.StatusBarView
{
    public partial class StatusBarView : UserControl, IView
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
