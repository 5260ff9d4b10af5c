/*
 * Code-behind for the fetch status view; the explicit IView.DataContext passes straight through to
 * the control's own DataContext.
 */
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Controls;

namespace EResultsLite.Views.StartView.StatusView
{
	/// <summary>
	/// Interaction logic for StatusView.xaml
	/// </summary>
	public partial class StatusView : UserControl, IView
	{
		public StatusView()
		{
			InitializeComponent();
		}

		#region IView implementations ///////////////////////////////////////
		object IView.DataContext { get => DataContext; set => DataContext = value; }
		#endregion IView implementations ////////////////////////////////////
	}
}
