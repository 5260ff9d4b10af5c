/*
 * Window shell for a long background job. Once loaded, it hands the injected worker to its view
 * model, which runs the worker and closes the window through the passed callback.
 */
using System.Windows;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.ProgressDialog
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window, IView
    {
        private readonly IProgressWorker _worker;

        public ProgressDialog(IProgressWorker worker)
        {
            _worker = worker;

            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ProgressDialogViewModel)
                .Start(_worker, () => Close());
        }
    }
}
