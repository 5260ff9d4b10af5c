/*
 * Runs the program's Rastilippu code end to end over HTTP against a stub server. Each test builds
 * its own Unity container in OpenCompetition, with a null notifier and a recording logger, creates
 * a competition file linked to the stub's one event, and only then starts the server with the key
 * the program sends, or with a wrong one. Background work is triggered by publishing the program's
 * events, and outcomes are checked by polling the server's store, the logger or the notifier.
 * Dispose closes the competition, stops the server, deletes the file and restores the key state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.ProgressDialog;
using EResultsLite.Views.StartView;
using EResultsLite.Views.StartView.StatusView;
using EResultsLite.Views.SuunnistajanPalveluView;
using Microsoft.Practices.Unity;
using Prism.Events;
using Xunit;
using static EResultsLite.Common.Model.Result;
using static EResultsLite.Tests.ResultsTests;
using Settings = EResultsLite.Properties.Settings;
using Stub = RastilippuStub;

namespace EResultsLite.Tests
{
    /// <summary>
    /// Runs the program's Rastilippu classes against the stand-in server on a free localhost port.
    /// The key goes through the program's own vault; one already stored on this machine is used and
    /// left as it was.
    /// </summary>
    public class RastilippuTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in the run uses the same event id; each instance still gets its
        /// own server and store.
        /// </summary>
        private static readonly Guid EventUuid = Guid.NewGuid();
        private readonly string _url;
        /// <summary>
        /// Read when the instance is built, before OpenCompetition may store a test key.
        /// </summary>
        private readonly string _keyBefore = RastilippuUtils.GetAuthorizationKey();
        /// <summary>
        /// The store starts with a single event in series 1; tests add registrations, courses,
        /// series or results to it before starting the server.
        /// </summary>
        private readonly Stub.RastilippuServer _server = new Stub.RastilippuServer(new Stub.Store
        {
            Events = { new Stub.Event { Uuid = EventUuid, Name = "Iltarastit", StartTime = "01.06.2025 17:00", EndTime = "01.06.2025 20:00", SeriesId = 1 } }
        });
        /// <summary>
        /// A unique temp path for this test's competition file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        private readonly RecordingLogger _logger = new RecordingLogger();
        private readonly NullNotifier _notifier = new NullNotifier();
        /// <summary>
        /// Null until OpenCompetition runs; Dispose checks for that.
        /// </summary>
        private IUnityContainer _container;

        public RastilippuTests()
        {
            // The settings are process-wide, so each instance re-points the service URL at its own
            // port and turns automatic result sending on.
            _url = $"http://localhost:{TestWait.FreePort()}/";
            Settings.Default.SuunnistajanPalveluServiceBaseUrl = _url;
            Settings.Default.AutoSendRastilippuResults = true;
        }

        public void Dispose()
        {
            // Publishing the close event lets the program's handlers wind down the competition
            // before the server is disposed.
            _container?.Resolve<IEventAggregator>().GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
            _server.Dispose();
            File.Delete(_file);
            // A test key is only stored when none existed, so only then is the empty key written
            // back.
            if (string.IsNullOrWhiteSpace(_keyBefore))
                RastilippuUtils.SaveAuthorizationKey(_keyBefore);
        }

        /// <summary>
        /// The program's services with a competition attached to the event, and the key that the
        /// program now sends.
        /// </summary>
        private async Task<(IWorkplaceService, string)> OpenCompetition(params Course[] courses)
        {
            _container = new UnityContainer();
            // The notifier is registered before RegisterServices and the logger after it, so a
            // logger registration made there is replaced by the recording one.
            _container.RegisterInstance<INotifierService>(_notifier);
            ContainerSetup.RegisterServices(_container);
            _container.RegisterInstance<ILogger>(_logger);
            // Activating stores the key through the program's vault; an existing key is used as
            // is.
            if (string.IsNullOrWhiteSpace(_keyBefore))
                await _container.Resolve<ISuunnistajanPalveluService>().Activate("testiavain");
            var workplace = _container.Resolve<IWorkplaceService>();
            // The competition id is the stub event's uuid, which is how the program's calls target
            // that event.
            Assert.True(await workplace.NewCompetitionAsync(_file,
                new Competition { Id = EventUuid.ToString(), Name = "Iltarastit", Date = "1.6.2025" }));
            foreach (var course in courses)
                workplace.AddNewCourse(course);
            // The key is read back after activation so the server can be started to accept exactly
            // what the program sends.
            return (workplace, RastilippuUtils.GetAuthorizationKey());
        }

        private T Event<T>() where T : EventBase, new() => _container.Resolve<IEventAggregator>().GetEvent<T>();

        /// <summary>
        /// A first result read on a course, with the background sender started on the competition's
        /// loading as the program starts it.
        /// </summary>
        private async Task ReadResult(IWorkplaceService workplace, Course course)
        {
            // Resolving the sender creates it so that it is subscribed before the loaded event is
            // published; the one-second delay lets it start before the result arrives.
            _container.Resolve<IRastilippuBackgroundResultSender>();
            Event<CompetitionLoadedEvent>().Publish(workplace.GetCurrentFilePath());
            await Task.Delay(1000);
            var competitor = NewCompetitor("Aino Virta");
            workplace.AddCompetitorToCourse(competitor, course.Name);
            // A valid 300-second result with punches on 31 and 32 and on 100.
            workplace.NewResult(competitor.Id, NewResult(competitor, ResultStatus.Valid, 300, ("31", 100), ("32", 200), ("100", 300)).Result);
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 100 ms for at most 300 rounds, about 30 seconds, then asserts the
            // condition so a timeout fails the test.
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }

        private List<Stub.Result> ServerResults()
        {
            // The copy is taken under a lock on the store and returned as a separate list, so
            // callers enumerate it without holding the lock.
            lock (_server.Store)
                return _server.Store.Results.ToList();
        }

        [Fact]
        public async Task RegistrationsOfTheEventComeIntoTheStartListThroughTheUpdater()
        {
            // The same registration twice; the program is expected to keep one competitor and log
            // a message about duplicates.
            _server.Store.Registrations[EventUuid] = Enumerable.Repeat(new Stub.Registration
            {
                FirstName = "Aino", LastName = "Virta", EmitNumber = "123456", RegistrationTime = new DateTime(2025, 5, 1, 9, 5, 0)
            }, 2).ToList();
            var (workplace, key) = await OpenCompetition();
            _server.Start(_url, key);
            var status = _container.Resolve<StatusViewViewModel>();
            var persons = _container.Resolve<IPersonService>();
            var fetched = new TaskCompletionSource<bool>();
            // What the start list grid does with fetched registrations.
            Event<RegistrationsFetchedEvent>().Subscribe(async r => { await persons.UpsertSPRegistrations(r); fetched.TrySetResult(true); },
                ThreadOption.PublisherThread, true);

            // Loading the competition starts the updater, which fetches the event's registrations
            // and publishes them.
            Event<CompetitionLoadedEvent>().Publish(workplace.GetCurrentFilePath());
            await fetched.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // Stopped at once so no further fetches run while the assertions read the start list.
            _container.Resolve<ISuunnistajanPalveluUpdater>().Stop();

            var competitor = Assert.Single(workplace.GetCourses().SelectMany(c => c.Competitors));
            // The name comes out last name first, the card is parsed from the emit number and the
            // time is formatted as day.month.year hour.minutes.seconds.
            Assert.Equal(("Virta Aino", 123456, "1.5.2025 9.05.00"), (competitor.Name, competitor.Card, competitor.RegistrationTime));
            Assert.Contains(_logger.Messages, m => m.Contains("duplikaatteja"));
            // Keeps the status view model reachable until here so it is not collected while the
            // fetch runs.
            GC.KeepAlive(status);
        }

        [Fact]
        public async Task UpdaterStartedAgainAtOnceStillFetches()
        {
            var (_, key) = await OpenCompetition();
            _server.Start(_url, key);
            var updater = _container.Resolve<ISuunnistajanPalveluUpdater>();
            var fetched = new TaskCompletionSource<bool>();
            Event<RegistrationsFetchedEvent>().Subscribe(r => fetched.TrySetResult(true), ThreadOption.PublisherThread, true);

            // As when the competition loads and the service is activated right after it.
            updater.Start(EventUuid.ToString(), 60);
            updater.Start(EventUuid.ToString(), 60);
            await fetched.Task.WaitAsync(TimeSpan.FromSeconds(20));
            updater.Stop();
        }

        [Fact]
        public async Task EventChosenInTheTabBecomesANewCompetition()
        {
            // A series with id 1, the series the stored event belongs to.
            _server.Store.EventSeries[1] = new Stub.EventSeries { Id = 1, Name = "Iltarastit 2025", OpeningDate = "2025-05-01", ClosingDate = "2025-09-30" };
            var (_, key) = await OpenCompetition();
            _server.Start(_url, key);
            var tab = _container.Resolve<SuunnistajanPalveluViewViewModel>();
            Competition requested = null;
            Event<NewSPCompetitionFileRequestEvent>().Subscribe(c => requested = c, ThreadOption.PublisherThread, true);

            // Opening the program makes the tab load events from the server; the test polls until
            // they arrive.
            Event<ProgramOpenedEvent>().Publish(string.Empty);
            await Until(() => tab.Events.Any());
            tab.SelectedEvent = tab.Events.Single();
            tab.NewCompetitionCommand.Execute();

            // The new competition request carries the event's uuid, its name and the date from its
            // start time.
            Assert.Equal((EventUuid.ToString(), "Iltarastit", "1.6.2025"), (requested.Id, requested.Name, requested.Date));
        }

        [Fact]
        public async Task NewResultIsSentInTheBackgroundWithItsCourse()
        {
            var course = NewCourse("31", "32");
            var (workplace, key) = await OpenCompetition(course);
            _server.Start(_url, key);

            await ReadResult(workplace, course);

            await Until(() => ServerResults().Any());
            var result = Assert.Single(ServerResults());
            // Status 0 is what the server holds for the valid result; the punch on 100 is not
            // among the sent control times.
            Assert.Equal((course.Id.ToString(), "Aino Virta", 0), (result.CourseId, result.Name, result.Status));
            Assert.Equal(new[] { "31", "32" }, result.ControlTimes.Select(c => c.Code));
            // Sending the result also created a course named A on the server for the event.
            Assert.Equal("A", Assert.Single(_server.Store.Courses[EventUuid]).Name);
        }

        [Fact]
        public async Task SendingAllResultsReplacesTheCoursesTheServiceHeld()
        {
            // The server already holds a course, and a result on it, that the program does not
            // know.
            _server.Store.Courses[EventUuid] = new List<Stub.Course> { new Stub.Course { Id = "old", Name = "Vanha" } };
            _server.Store.Results.Add(new Stub.Result { EventUuid = EventUuid.ToString(), CourseId = "old", ResultId = "r1" });
            var course = NewCourse("31").AddResult(NewResult(NewCompetitor("Aino Virta"), ResultStatus.Valid, 300, ("31", 100), ("100", 300)));
            var (workplace, key) = await OpenCompetition(course);
            _server.Start(_url, key);
            var progress = new Progress();

            using (var sender = new RastilippuResultsSender(workplace.GetCompetitionData(), workplace.GetCourses().ToList(), _logger, _container.Resolve<ISettingsService>()))
            {
                sender.DoWork(progress, CancellationToken.None);
                // Finished must report the success text and an empty error message within 20
                // seconds.
                Assert.Equal(("Tiedot lähettiin onnistuneesti.", ""), await progress.Done.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            }

            // Afterwards the server holds only the program's course and only the program's result;
            // the old ones are gone.
            Assert.Equal(course.Id.ToString(), Assert.Single(_server.Store.Courses[EventUuid]).Id);
            Assert.Equal("Aino Virta", Assert.Single(ServerResults()).Name);
        }

        [Fact]
        public async Task WrongKeyIsRefusedAndSendingStopsWithANotice()
        {
            var course = NewCourse("31", "32");
            var (workplace, key) = await OpenCompetition(course);
            // The server accepts only a key different from the one the program sends.
            _server.Start(_url, key + "x");

            await ReadResult(workplace, course);

            await Until(() => _notifier.Errors.Any());
            // A single error with the refusal text is reported, and nothing reaches the server.
            Assert.Contains("avain ei kelpaa", Assert.Single(_notifier.Errors));
            Assert.Empty(ServerResults());
        }

        [Fact]
        public async Task BackgroundSenderRetriesASendThatFailed()
        {
            var course = NewCourse("31", "32");
            var (workplace, key) = await OpenCompetition(course);

            // The server is down at the first try and up before the retry five seconds later.
            await ReadResult(workplace, course);
            // The server is not started yet, so the first send fails; the logged retry notice is
            // the signal to start it.
            await Until(() => _logger.Messages.Any(m => m.Contains("retrying")));
            _server.Start(_url, key);

            await Until(() => ServerResults().Any());
            Assert.Equal("Aino Virta", Assert.Single(ServerResults()).Name);
            // The successful retry must not leave any user-facing error.
            Assert.Empty(_notifier.Errors);
        }

        private class Progress : IProgress
        {
            /// <summary>
            /// Completed by Finished; TrySetResult keeps a second call from throwing.
            /// </summary>
            public TaskCompletionSource<(string, string)> Done { get; } = new TaskCompletionSource<(string, string)>();
            public void UpdateStatus(string status) { }
            public void Finished(string infoMessage, string errorMessage) => Done.TrySetResult((infoMessage, errorMessage));
        }

        private class RecordingLogger : ILogger
        {
            /// <summary>
            /// A concurrent queue, because the program logs from background work while the test
            /// reads the messages.
            /// </summary>
            public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();
            public void Debug(string message) => Messages.Enqueue(message);
            public void Error(string message) => Messages.Enqueue(message);
            /// <summary>
            /// This overload records the exception text; the others record only the message.
            /// </summary>
            public void Error(MethodBase method, Exception ex) => Messages.Enqueue(ex.ToString());
            public void Error(MethodBase method, string message) => Messages.Enqueue(message);
            public void Error(string message, Exception ex) => Messages.Enqueue(message);
            public void Error(MethodBase method, string message, Exception ex) => Messages.Enqueue(message);
            public void Info(string message) => Messages.Enqueue(message);
        }
    }
}
