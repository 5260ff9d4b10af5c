/*
 * Code-behind for the card reader simulator window; it only loads its XAML, and the view model
 * supplies the behaviour.
 */
using System.Windows;
using Microsoft.Practices.Prism.Mvvm;

namespace EResultsLite.Views.CardReaderSimulatorWindow
{
    /// <summary>
    /// Interaction logic for CardReaderSimulatorWindow.xaml
    /// </summary>
    public partial class CardReaderSimulatorWindow: Window, IView
    {
        public CardReaderSimulatorWindow()
        {
            InitializeComponent();
        }
    }
}
