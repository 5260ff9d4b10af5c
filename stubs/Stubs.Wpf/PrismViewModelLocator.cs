// Stand-in for Prism's attached property (Microsoft.Practices.Prism.Mvvm.ViewModelLocator.AutoWireViewModel)
// that gives a view in XAML its view model through ViewModelLocationProvider.
using System.Windows;

namespace Microsoft.Practices.Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is IView view)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(view);
            }
        }
    }
}
