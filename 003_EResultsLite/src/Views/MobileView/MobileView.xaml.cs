/*
 * Code-behind that only loads the view's XAML; the view holds no behavior of its own here.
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
    }
}
