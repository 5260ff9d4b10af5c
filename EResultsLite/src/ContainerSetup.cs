/*
 * Registers the program's services in the container, each as one shared instance under its
 * interface, and starts the ones that work by themselves. The notifier, the dialog service and
 * the card reader service need the desktop and are registered by the App before these.
 */
using EResults.CardDataManagement;
using EResults.UtilityClasses.Interfaces;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Mobile;
using EResultsLite.PersonRegister.Repository;
using EResultsLite.Rastilippu;
using EResultsLite.ResultWriters;
using EResultsLite.Services;
using EResultsLite.Services.CardReading;
using EResultsLite.Services.Calculation;
using EResultsLite.Services.Data;
using EResultsLite.Services.Interfaces;
using EResultsLite.Services.PersonRegister;
using EResultsLite.Services.Results;
using EResultsLite.Services.Workplace;
using EResultsLite.Views.StartView;
using Microsoft.Practices.Unity;
using Prism.Events;
using PersonRegisterRepository = EResultsLite.PersonRegister.Repository.LiteDB.PersonRegisterRepository;

namespace EResultsLite
{
    public static class ContainerSetup
    {
        public static void RegisterServices(IUnityContainer container)
        {
            // The aggregator is registered as a ready-made instance, so every service that takes
            // IEventAggregator from this container gets this same one; publishers and subscribers
            // have to share it for an event to reach anyone.
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Register<ILogger, LoggingService>(container);
            Register<ISettingsService, SettingsService>(container);
            // No class of its own stands behind the read-only settings: the factory resolves
            // ISettingsService, which is one shared instance, so the services that only read the
            // settings see the same object and values as the ones that change them.
            container.RegisterType<IReadonlySettingsService>(new InjectionFactory(c => c.Resolve<ISettingsService>()));
            Register<ICardReaderSettingsService, CardReaderSettingsService>(container);
            Register<IProvideCalculation, CalculationsHelper>(container);
            Register<IWorkplaceService, WorkplaceService>(container);
            Register<ITransactionService, TransactionService>(container);
            Register<IWorkplaceSaver, WorkplaceAutoSaver>(container);
            Register<IRecentFileService, RecentFileService>(container);
            Register<IFileService, FileService>(container);
            Register<ICoursesService, CoursesService>(container);
            Register<ICourseMatchingService, CourseMatchingService>(container);
            Register<IPersonService, PersonService>(container);
            Register<IResultsCalculator, ResultsCalculator>(container);
            Register<ISplitTimesCalculator, SplitTimesCalculator>(container);
            Register<IResultsService, ResultsService>(container);
            Register<IResultNotifierService, ResultNotifierService>(container);
            Register<IResultsSettingsService, ResultsSettingsService>(container);
            Register<ICreateResultsWriters, ResultsWriterFactory>(container);
            Register<IResultsWriterService, ResultsWriterService>(container);
            Register<IPluginsService, PluginsService>(container);
            Register<IResultsPrinterService, ResultsPrinterService>(container);
            Register<IExportService, ExportService>(container);
            Register<IImportService, ImportService>(container);
            // The alias at the top of the file makes this the LiteDB person register repository.
            Register<IPersonRegisterRepository, PersonRegisterRepository>(container);
            Register<IPersonRegisterService, PersonRegisterService>(container);
            Register<IPersonRegisterImportExportService, PersonRegisterImportExportService>(container);
            Register<ISuunnistajanPalveluService, SuunnistajanPalveluService>(container);
            Register<ISuunnistajanPalveluUpdater, SuunnistajanPalveluUpdater>(container);
            Register<IRastilippuResultSender, RastilippuResultSender>(container);
            Register<IRastilippuBackgroundResultSender, RastilippuBackgroundResultSender>(container);
            Register<IMobileService, MobileService>(container);
            Register<IMobileBlobService, BlobService>(container);
            Register<IMobileQueueListener, QueueListener>(container);
        }

        /// <summary>
        /// Creates the services that act only on events, so that they are listening before the
        /// first one is published.
        /// </summary>
        public static void StartBackgroundServices(IUnityContainer container)
        {
            // Each resolve here creates the service's one shared instance and the container keeps
            // it, so it stays alive and subscribed with nothing else holding it. RegisterServices
            // has to run first, or these resolves find no mapping for the interfaces.
            container.Resolve<IWorkplaceSaver>();
            container.Resolve<IResultsPrinterService>();
            container.Resolve<IResultNotifierService>();
            container.Resolve<IRastilippuBackgroundResultSender>();
            container.Resolve<IMobileQueueListener>();
        }

        /// <summary>
        /// ContainerControlledLifetimeManager gives one instance per container, created on its
        /// first resolve, and the constraint makes the compiler reject a class that does not
        /// implement the interface it is registered under.
        /// </summary>
        private static void Register<TFrom, TTo>(IUnityContainer container) where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        }
    }
}
