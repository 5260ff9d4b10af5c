/*
 * Code-behind for the start screen, exposing its WPF DataContext through Prism's IView so that a
 * view model can be attached.
 */
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Controls;

namespace EResultsLite.Views.StartView
{
	/// <summary>
	/// Interaction logic for StartView.xaml
	/// </summary>
	public partial class StartView : UserControl, IView
	{
		public StartView()
		{
			InitializeComponent();
		}

		#region IView implementations ///////////////////////////////////////
		object IView.DataContext { get => DataContext; set => DataContext = value; }
		#endregion IView implementations ////////////////////////////////////
	}
}
