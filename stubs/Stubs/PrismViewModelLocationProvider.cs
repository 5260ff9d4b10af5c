// Stand-in for Prism's view model location (Microsoft.Practices.Prism.Mvvm.ViewModelLocationProvider):
// finds a view's view model by name, the view's full type name with "ViewModel" after it, and
// creates it with the factory the program sets (its container).
using System;

namespace Microsoft.Practices.Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static Func<Type, object> _factory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
        {
            _factory = factory;
        }

        /// <summary>A view with no view model of that name is left as it is.</summary>
        public static void AutoWireViewModelChanged(IView view)
        {
            var viewType = view.GetType();
            var viewModelType = viewType.Assembly.GetType(viewType.FullName + "ViewModel");
            if (viewModelType != null)
            {
                view.DataContext = _factory(viewModelType);
            }
        }
    }
}
