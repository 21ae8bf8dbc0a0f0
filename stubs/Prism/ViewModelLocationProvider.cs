// Stand-in for Prism (not served here): the factory that creates view models for ViewModelLocator.
using System;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static Func<Type, object> _defaultViewModelFactory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
        {
            _defaultViewModelFactory = factory;
        }

        /// <summary>
        /// Tao.Views.MainWindow is wired to Tao.ViewModels.MainWindowViewModel of the view's assembly.
        /// </summary>
        internal static object CreateViewModel(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            var viewModelType = viewType.Assembly.GetType(name, true);
            return _defaultViewModelFactory(viewModelType);
        }
    }
}
