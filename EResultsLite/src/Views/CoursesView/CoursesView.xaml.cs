/*
 * Code-behind of the courses tab; its view model comes through Prism's IView.
 */
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Controls;

namespace EResultsLite.Views.CoursesView
{
    public partial class CoursesView : UserControl, IView
    {
        public CoursesView()
        {
            InitializeComponent();
        }
    }
}
