/*
 * Shared test doubles and helpers. NullLogger discards messages, and NullNotifier records them in
 * lists the tests read. TestProgram builds the real program container around that notifier, and
 * TestWait polls for background work. TestProgram.StartAsync registers the notifier, card reader
 * and query dialog, then the program's services. It then starts the background services and
 * creates a competition file in the temp folder with one course of controls 31 and 32 and one
 * runner on card 12345.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Services;
using EResultsLite.Services.CardReading;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Unity;
using Xunit;

// The tests share the program's settings file and the user's settings, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EResultsLite.Tests
{
    internal class NullLogger : ILogger
    {
        public void Debug(string message) { }
        public void Error(string message) { }
        public void Error(MethodBase method, Exception ex) { }
        public void Error(MethodBase method, string message) { }
        public void Error(string message, Exception ex) { }
        public void Error(MethodBase method, string message, Exception ex) { }
        public void Info(string message) { }
    }

    internal class NullNotifier : INotifierService
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Infos { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        /// <summary>
        /// Critical messages are recorded together with the errors, so both appear in Errors.
        /// </summary>
        public void Critical(string message) => Errors.Add(message);
        public void Error(string message) => Errors.Add(message);
        public void Info(string message) => Infos.Add(message);
        public void Warning(string message) => Warnings.Add(message);
    }

    /// <summary>The program's container with a new competition file of one course and one runner.</summary>
    internal class TestProgram
    {
        public IUnityContainer Container { get; } = new UnityContainer();
        public NullNotifier Notifier { get; } = new NullNotifier();
        public DTO.Course Course { get; private set; }
        public Person Runner { get; } = new Person { Name = "Aino Rastas", Club = "OK Testi", Card = 12345 };

        /// <summary>
        /// Resolves from the container on each call, so whether two calls return the same object
        /// depends on how the type was registered.
        /// </summary>
        public T Get<T>() => Container.Resolve<T>();

        public static async Task<TestProgram> StartAsync()
        {
            var program = new TestProgram();
            // Registered as an instance, so services that resolve INotifierService get the object
            // whose lists the tests read.
            program.Container.RegisterInstance<INotifierService>(program.Notifier);
            program.Container.RegisterType<ICardReaderService, CardReaderService>(new ContainerControlledLifetimeManager());
            program.Container.RegisterType<IQueryDialogService, QueryDialogService>(new ContainerControlledLifetimeManager());
            ContainerSetup.RegisterServices(program.Container);
            ContainerSetup.StartBackgroundServices(program.Container);
            // A unique .json path for each program keeps tests from sharing a competition file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Assert.True(await program.Get<IWorkplaceService>().NewCompetitionAsync(path, new Competition { Name = "Cup" }));
            program.Course = program.Get<ICoursesService>().CreateNewCourse(new[] { new EResults.CardDataManagement.Model.Punch { Code = "31" }, new EResults.CardDataManagement.Model.Punch { Code = "32" } });
            Assert.True(await program.Get<IPersonService>().AddPersonToCourseAsync(program.Runner, program.Course));
            return program;
        }
    }

    internal static class TestWait
    {
        /// <summary>Waits up to five seconds for background work to make the condition true.</summary>
        public static async Task UntilAsync(Func<bool> condition)
        {
            // Polls every 100 ms for up to 50 tries. On timeout it returns without failing, and
            // the caller's later assertions report the failure.
            for (var i = 0; i < 50 && !condition(); i++) await Task.Delay(100);
        }

        /// <summary>A port on this machine that nothing listens on now.</summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose a port. The listener is stopped before the number is
            // returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
