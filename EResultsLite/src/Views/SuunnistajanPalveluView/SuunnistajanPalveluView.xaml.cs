/*
 * Code-behind for the online service tab; the explicit IView.DataContext passes straight through
 * to the control's own DataContext.
 */
using Microsoft.Practices.Prism.Mvvm;
using System.Windows.Controls;

namespace EResultsLite.Views.SuunnistajanPalveluView
{
	/// <summary>
	/// Interaction logic for SuunnistajanPalveluView.xaml
	/// </summary>
	public partial class SuunnistajanPalveluView : UserControl, IView
	{
		public SuunnistajanPalveluView()
		{
			InitializeComponent();
		}

		#region IView implementations ///////////////////////////////////////
		object IView.DataContext { get => DataContext; set => DataContext = value; }
		#endregion IView implementations ////////////////////////////////////
	}
}
