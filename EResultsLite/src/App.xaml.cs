/*
 * The program's start: shows the texts in the language chosen in the settings, builds the
 * container with the desktop services and the rest from ContainerSetup, lets the views find
 * their view models through it, starts the services that work by themselves and shows the Shell.
 */
using EResultsLite.Common;
using EResultsLite.Services;
using EResultsLite.Services.CardReading;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Unity;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace EResultsLite
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(EResultsLite.Properties.Settings.Default.ApplicationLanguage);

            var container = new UnityContainer();
            container.RegisterType<INotifierService, NotifierService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IQueryDialogService, QueryDialogService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICardReaderService, CardReaderService>(new ContainerControlledLifetimeManager());
            ContainerSetup.RegisterServices(container);
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => container.Resolve(type));

            ContainerSetup.StartBackgroundServices(container);
            container.Resolve<ICardReaderService>();

            MainWindow = container.Resolve<Shell>();
            MainWindow.Show();
        }
    }
}
