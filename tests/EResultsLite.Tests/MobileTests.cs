/*
 * Runs the mobile services against Azure storage. Competitions and the person register are sent to
 * blob containers through SAS links, then listed, downloaded and deleted there. The queue listener
 * turns queued sign-ups into competitors of the loaded competition. Each test gets its own Unity
 * container with the program's services, a notifier that records notices, and new containers or
 * queues. The listener is steered only through events: tests hand it the loaded competition and
 * the queue SAS, then request a receive state until it is reported. Some tests swap in a mobile
 * service or person register that waits or fails, to check that such a sign-up stays in the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Mobile;
using EResultsLite.PersonRegister.Model;
using EResultsLite.PersonRegister.Repository;
using EResultsLite.Services;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.MobileView;
using Microsoft.Practices.Unity;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.Tests
{
    /// <summary>
    /// Runs against the local storage emulator that .ci/run starts (its well known development
    /// account on 127.0.0.1:10000 and 10001); each test makes its own container or queue and SAS.
    /// </summary>
    public class MobileTests
    {
        private static readonly CloudStorageAccount Account = CloudStorageAccount.DevelopmentStorageAccount;
        /// <summary>
        /// Passed to every service call that takes a cancellation token where nothing is to be
        /// cancelled.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;

        private readonly NullNotifier _notifier = new NullNotifier();
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test resolves services
        /// from a container of its own.
        /// </summary>
        private readonly UnityContainer _container = new UnityContainer();

        public MobileTests()
        {
            // Services resolved from the container report to this notifier, whose Errors the
            // sign-in test reads.
            _container.RegisterInstance<INotifierService>(_notifier);
            _container.RegisterType<IQueryDialogService, QueryDialogService>();
            ContainerSetup.RegisterServices(_container);
        }

        /// <summary>
        /// Guid format N gives 32 lowercase hex digits, so "c" plus that is a new lowercase
        /// container name on each call. The SAS string the library returns starts with "?", so
        /// appending it to the container URI gives a full link with the given rights, valid for one
        /// hour.
        /// </summary>
        private static async Task<(CloudBlobContainer, string)> NewBlobContainer(SharedAccessBlobPermissions rights)
        {
            var container = Account.CreateCloudBlobClient().GetContainerReference("c" + Guid.NewGuid().ToString("N"));
            await container.CreateAsync();
            var policy = new SharedAccessBlobPolicy { Permissions = rights, SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1) };
            return (container, container.Uri + container.GetSharedAccessSignature(policy));
        }

        /// <summary>
        /// Creates a new competition file under a unique temp path and adds each named course with
        /// no controls; the assert ends the test if creating fails. The tests expect the mobile
        /// services resolved from the same container to see this workplace.
        /// </summary>
        private async Task<(IWorkplaceService, Competition)> LoadCompetition(params string[] courses)
        {
            var workplace = _container.Resolve<IWorkplaceService>();
            var competition = new Competition { Name = "Kevätrastit", Date = "1.6.2025", Location = "Metsä" };
            Assert.True(await workplace.NewCompetitionAsync(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"), competition));
            foreach (var name in courses)
                workplace.AddNewCourse(new Course(Guid.NewGuid(), name, 3.0, new List<Control>(), 1));
            return (workplace, competition);
        }

        /// <summary>
        /// A version 1.1 sign-up for the given competition. CardNo and CompetitorType are strings
        /// here; the queue test expects them to come out as card 12345 and Competitor.Type.Man.
        /// </summary>
        private static MobileQueueContent SignUp(string name, Competition competition, string course = "A") => new MobileQueueContent
        {
            MessageVersionMajor = 1, MessageVersionMinor = 1, CompetitionId = competition.CompetitionId.Value,
            CompetitionName = competition.Name, CompetitionDate = competition.Date, CompetitionLocation = competition.Location,
            Name = name, Club = "OK Testi", Course = course, CardNo = "12345", CompetitorType = "Man"
        };

        [Fact]
        public async Task CompetitionSentIsListedDownloadsBackEqualAndIsRemoved()
        {
            var (workplace, competition) = await LoadCompetition("A");
            var blobs = _container.Resolve<IMobileBlobService>();
            // The SAS holds all four rights the round trip uses: write to send, list, read to
            // download, and delete.
            var (_, sas) = await NewBlobContainer(SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write
                | SharedAccessBlobPermissions.List | SharedAccessBlobPermissions.Delete);

            Assert.Equal(BlobErrors.None, await blobs.SendCompetitionToBlob(sas, workplace.GetCurrentFilePath(), competition, workplace.GetCourses(), None));
            var (files, error) = await blobs.ListBlobCompetitions(sas, None);
            Assert.Equal(BlobErrors.None, error);
            var file = Assert.Single(files);
            // The listing must give back the name, date, location and id the competition was sent
            // with.
            Assert.Equal(("Kevätrastit", "1.6.2025", "Metsä", competition.CompetitionId), (file.Name, file.Date, file.Location, file.CompetitionId));

            var downloaded = Path.GetTempFileName();
            Assert.Equal(BlobErrors.None, await blobs.DownloadFile(sas, downloaded, file, None));
            // The downloaded copy must match the saved competition file byte for byte.
            Assert.Equal(File.ReadAllBytes(workplace.GetCurrentFilePath()), File.ReadAllBytes(downloaded));

            Assert.Equal(BlobErrors.None, await blobs.DeleteBlobCompetition(sas, file, None));
            Assert.Empty((await blobs.ListBlobCompetitions(sas, None)).Item1);
        }

        [Fact]
        public async Task PersonRegisterGoesUpWithItsHiddenSqliteCompanionAndIsRemovedWithIt()
        {
            await _container.Resolve<IPersonRegisterRepository>().AddNewAsync(
                new RegisterPerson("Mobiili Maija", "OK Testi", 4321, false, RegisterPerson.PersonType.Woman, ""));
            var blobs = _container.Resolve<IMobileBlobService>();
            var (storage, sas) = await NewBlobContainer(SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write
                | SharedAccessBlobPermissions.List | SharedAccessBlobPermissions.Delete);

            Assert.Equal(BlobErrors.None, await blobs.SendPersonRegister(sas, None));
            // The listing shows one register entry, although the container then holds two blobs,
            // as the flat listing below shows.
            var register = Assert.Single((await blobs.ListBlobCompetitions(sas, None)).Item1);
            Assert.Equal(BlobFileInfo.FileTypeRegister, register.FileType);
            // A flat listing returns blobs under any prefix. The names are sorted, so the expected
            // array has to be in that sorted order.
            Assert.Equal(new[] { BlobFileInfo.FileNameRegister, BlobFileInfo.FileNameRegisterSqlite },
                storage.ListBlobs(null, true).Cast<CloudBlockBlob>().Select(b => b.Name).OrderBy(n => n));

            // Deleting the one listed entry must remove both blobs.
            Assert.Equal(BlobErrors.None, await blobs.DeleteBlobCompetition(sas, register, None));
            Assert.Empty(storage.ListBlobs(null, true));
        }

        [Fact]
        public async Task StorageRefusingTheSasGivesNotAuthorized()
        {
            // A read-only SAS lacks the List right, so storage refuses the listing and the service
            // reports NotAuthorized in the second item of its result.
            var (_, sas) = await NewBlobContainer(SharedAccessBlobPermissions.Read);

            Assert.Equal(BlobErrors.NotAuthorized, (await _container.Resolve<IMobileBlobService>().ListBlobCompetitions(sas, None)).Item2);
        }

        [Fact]
        public async Task QueuedSignUpForTheLoadedCompetitionIsAddedAndOneForAnotherIsSkipped()
        {
            var (workplace, competition) = await LoadCompetition("A");
            // The queue and both sign-ups exist before the listener starts, so its first
            // successful poll can find them.
            var queue = Account.CreateCloudQueueClient().GetQueueReference("q" + Guid.NewGuid().ToString("N"));
            await queue.CreateAsync();
            // A competition with a different id; its sign-up must be skipped.
            var other = new Competition { CompetitionId = Guid.NewGuid(), Name = "Syysrastit" };
            await queue.AddMessageAsync(new CloudQueueMessage(JsonConvert.SerializeObject(SignUp("Mobiili Matti", competition))));
            await queue.AddMessageAsync(new CloudQueueMessage(JsonConvert.SerializeObject(SignUp("Muu Maija", other))));
            // Read and ProcessMessages let the holder read, get and delete messages, which
            // receiving needs.
            var queueSas = queue.Uri + queue.GetSharedAccessSignature(new SharedAccessQueuePolicy
            {
                Permissions = SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.ProcessMessages,
                SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
            });

            var events = _container.Resolve<IEventAggregator>();
            var started = new TaskCompletionSource<bool>();
            var received = new TaskCompletionSource<bool>();
            // Held strongly: the event aggregator keeps closure targets only through weak
            // references, so otherwise these handlers could be collected before the events fire.
            events.GetEvent<MobileReceiveStateChanged>().Subscribe(on => { if (on) started.TrySetResult(true); }, ThreadOption.PublisherThread, true);
            events.GetEvent<MobileRegistrationsReceived>().Subscribe(_ => received.TrySetResult(true), ThreadOption.PublisherThread, true);
            // Resolved only for its effect: the listener must exist and be subscribed before the
            // events below are published.
            _container.Resolve<IMobileQueueListener>();
            events.GetEvent<CompetitionLoadedEvent>().Publish(string.Empty);
            events.GetEvent<LoggedInEvent>().Publish(queueSas);
            // The listener takes each event on a thread of its own and ignores a start before it
            // has both the competition and the queue, so the start is asked until it is reported.
            for (int i = 0; i < 50 && !started.Task.IsCompleted; i++)
            {
                events.GetEvent<ChangeMobileReceiveState>().Publish(true);
                await Task.WhenAny(started.Task, Task.Delay(200));
            }
            // Waits up to 30 seconds for the registrations event; comparing the winning task with
            // received.Task tells the signal from the timeout.
            Assert.True(await Task.WhenAny(received.Task, Task.Delay(30000)) == received.Task);
            events.GetEvent<ChangeMobileReceiveState>().Publish(false);

            // The matching sign-up becomes the only competitor of course A, with the card number
            // parsed to 12345.
            var added = Assert.Single(workplace.GetCourses().Single(c => c.Name == "A").Competitors);
            Assert.Equal(("Mobiili Matti", 12345, Competitor.Type.Man), (added.Name, added.Card, added.CompetitorType));
            Assert.DoesNotContain(workplace.GetCourses().SelectMany(c => c.Competitors), c => c.Name == "Muu Maija");
            // GetMessageAsync returns null when no message is visible, so neither sign-up is left
            // to be read.
            Assert.Null(await queue.GetMessageAsync());
        }

        [Fact]
        public async Task CompetitionSentWithoutNameDateOrLocationIsListedWithPlaceholders()
        {
            var (workplace, competition) = await LoadCompetition("A");
            var blobs = _container.Resolve<IMobileBlobService>();
            // No Delete right, as this test deletes nothing.
            var (_, sas) = await NewBlobContainer(SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List);
            // Same id as the loaded competition, but with an empty name, a blank date and a null
            // location.
            var blank = new Competition { CompetitionId = competition.CompetitionId, Name = "", Date = " ", Location = null };

            Assert.Equal(BlobErrors.None, await blobs.SendCompetitionToBlob(sas, workplace.GetCurrentFilePath(), blank, workplace.GetCourses(), None));
            var (files, error) = await blobs.ListBlobCompetitions(sas, None);

            Assert.Equal(BlobErrors.None, error);
            var file = Assert.Single(files);
            // Each missing text gets its own placeholder in the listing; the date of a single
            // space counts as missing too.
            Assert.Equal(("???", "?.?.????", "???"), (file.Name, file.Date, file.Location));
        }

        [Fact]
        public async Task ReceivingStoppedAfterAFailedPollAndStartedAgainPollsOnceAnInterval()
        {
            var (_, competition) = await LoadCompetition("A");
            // The queue is made only after the first start, so that start's poll fails.
            var queue = Account.CreateCloudQueueClient().GetQueueReference("q" + Guid.NewGuid().ToString("N"));
            // A SAS is signed on the client with the account key, so it can be made for a queue
            // that does not exist yet.
            var events = await StartListener(QueueSas(queue));
            var received = new TaskCompletionSource<bool>();
            events.GetEvent<MobileRegistrationsReceived>().Subscribe(_ => received.TrySetResult(true), ThreadOption.PublisherThread, true);
            // One second in which the first start's poll fails on the missing queue, before
            // receiving is stopped.
            await Task.Delay(1000);
            await SetReceiving(events, false);
            await queue.CreateAsync();
            // Five seconds with receiving stopped and the queue now present but still empty.
            await Task.Delay(5000);

            await SetReceiving(events, true);
            // The final assert measures the elapsed time from this restart.
            var restarted = DateTime.UtcNow;
            await Task.Delay(1000);
            // The sign-up is queued about a second after the restart.
            await queue.AddMessageAsync(new CloudQueueMessage(JsonConvert.SerializeObject(SignUp("Mobiili Matti", competition))));
            Assert.True(await Task.WhenAny(received.Task, Task.Delay(30000)) == received.Task);
            await SetReceiving(events, false);

            // Only the restarted loop polls, so a sign-up queued just after its first poll waits for the next one.
            Assert.True(DateTime.UtcNow - restarted > TimeSpan.FromSeconds(12));
        }

        [Fact]
        public async Task SignUpStaysInTheQueueWhenReceivingStopsWhileItIsBeingAdded()
        {
            var (_, competition) = await LoadCompetition("A");
            var adding = new TaskCompletionSource<bool>();
            // Unity lets this later registration replace the program's IMobileService. The
            // listener is resolved only afterwards, in StartListener, so it is built with this
            // waiting service.
            _container.RegisterInstance<IMobileService>(new WaitingMobileService(adding));
            var queue = await NewQueue(SignUp("Mobiili Matti", competition));
            var events = await StartListener(QueueSas(queue));

            // adding completes when the listener hands the sign-up to the service, so receiving is
            // stopped while the add is still in progress.
            Assert.True(await Task.WhenAny(adding.Task, Task.Delay(30000)) == adding.Task);
            await SetReceiving(events, false);

            await queue.FetchAttributesAsync();
            // FetchAttributesAsync fills ApproximateMessageCount; a count of one means the
            // interrupted add left the sign-up in the queue.
            Assert.Equal(1, queue.ApproximateMessageCount);
        }

        [Fact]
        public async Task SignUpStaysInTheQueueWhenThePersonRegisterFails()
        {
            var (_, competition) = await LoadCompetition("A");
            // DispatchProxy generates a class that derives from UnavailableRegister and implements
            // the interface, so the proxy can be cast back through object to reach Called.
            var register = DispatchProxy.Create<IPersonRegisterService, UnavailableRegister>();
            var called = ((UnavailableRegister)(object)register).Called.Task;
            _container.RegisterInstance(register);
            var signUp = SignUp("Mobiili Matti", competition);
            // AddToRegister makes the listener use the register, and every call on that register
            // fails.
            signUp.AddToRegister = true;
            var queue = await NewQueue(signUp);
            var events = await StartListener(QueueSas(queue));

            // Stopping only after the register was called makes sure the failure happened before
            // the queue is checked.
            Assert.True(await Task.WhenAny(called, Task.Delay(30000)) == called);
            await SetReceiving(events, false);

            await queue.FetchAttributesAsync();
            Assert.Equal(1, queue.ApproximateMessageCount);
        }

        private static async Task<CloudQueue> NewQueue(params MobileQueueContent[] signUps)
        {
            // Creates a new queue and adds each sign-up as a JSON message before anything listens.
            var queue = Account.CreateCloudQueueClient().GetQueueReference("q" + Guid.NewGuid().ToString("N"));
            await queue.CreateAsync();
            foreach (var signUp in signUps)
                await queue.AddMessageAsync(new CloudQueueMessage(JsonConvert.SerializeObject(signUp)));
            return queue;
        }

        /// <summary>
        /// The same one-hour read and process rights as in the queue test above.
        /// </summary>
        private static string QueueSas(CloudQueue queue) => queue.Uri + queue.GetSharedAccessSignature(new SharedAccessQueuePolicy
        {
            Permissions = SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.ProcessMessages,
            SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
        });

        /// <summary>Gives the listener the loaded competition and the queue and starts receiving.</summary>
        private async Task<IEventAggregator> StartListener(string queueSas)
        {
            var events = _container.Resolve<IEventAggregator>();
            // Resolved before the publishes, so the listener is subscribed when they fire.
            _container.Resolve<IMobileQueueListener>();
            events.GetEvent<CompetitionLoadedEvent>().Publish(string.Empty);
            events.GetEvent<LoggedInEvent>().Publish(queueSas);
            // Returns only once the listener has reported receiving on; SetReceiving fails the
            // test otherwise.
            await SetReceiving(events, true);
            return events;
        }

        /// <summary>Asks for the receive state until the listener reports it, as the events reach it on threads of their own.</summary>
        private static async Task SetReceiving(IEventAggregator events, bool on)
        {
            var changed = new TaskCompletionSource<bool>();
            // The handler completes only on a report of the requested state. It is held strongly
            // so the closure survives the wait.
            var token = events.GetEvent<MobileReceiveStateChanged>().Subscribe(state => { if (state == on) changed.TrySetResult(true); }, ThreadOption.PublisherThread, true);
            // At most 50 requests, each followed by a wait of up to 200 ms, about ten seconds in
            // all; the loop ends early once the state is reported.
            for (int i = 0; i < 50 && !changed.Task.IsCompleted; i++)
            {
                events.GetEvent<ChangeMobileReceiveState>().Publish(on);
                await Task.WhenAny(changed.Task, Task.Delay(200));
            }
            // Unsubscribed before the assert, so a failed wait leaves no handler behind on the
            // event.
            events.GetEvent<MobileReceiveStateChanged>().Unsubscribe(token);
            Assert.True(changed.Task.IsCompleted);
        }

        /// <summary>Adds nothing until receiving is stopped, then returns as a cancelled add does.</summary>
        private class WaitingMobileService : IMobileService
        {
            private readonly TaskCompletionSource<bool> _adding;
            public WaitingMobileService(TaskCompletionSource<bool> adding) => _adding = adding;

            public async Task UpsertMobileRegistrations(IEnumerable<MobileQueueContent> registrations, CancellationToken cancelToken)
            {
                _adding.TrySetResult(true);
                // ContinueWith turns the cancelled delay into a completed task, so the method
                // returns without throwing when the token is cancelled.
                await Task.Delay(Timeout.Infinite, cancelToken).ContinueWith(t => { });
            }
        }

        /// <summary>A person register whose file cannot be opened.</summary>
        public class UnavailableRegister : DispatchProxy
        {
            public TaskCompletionSource<bool> Called { get; } = new TaskCompletionSource<bool>();

            /// <summary>
            /// Every member of the interface is routed here, so any call records Called and then
            /// throws.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Called.TrySetResult(true);
                throw new IOException("PersonRegister.db is in use by another process.");
            }
        }

        [Fact]
        public async Task RastilippuSignUpSentAgainMovesTheCompetitorFoundByItsSportId()
        {
            var (workplace, competition) = await LoadCompetition("A", "B");
            var mobile = _container.Resolve<IMobileService>();
            var signUp = SignUp("Rasti Riikka", competition);
            signUp.IsRastilippuPerson = true;
            signUp.SportId = "SP-1";
            signUp.PriceInCents = 1500;

            // Sent twice with only the course changed from A to B; the second send must find the
            // competitor by SportId and move it rather than add another.
            await mobile.UpsertMobileRegistrations(new[] { signUp }, None);
            signUp.Course = "B";
            await mobile.UpsertMobileRegistrations(new[] { signUp }, None);

            var competitor = Assert.Single(workplace.GetCourses().SelectMany(c => c.Competitors));
            Assert.Equal(("B", "SP-1"), (workplace.GetCourses().Single(c => c.Competitors.Contains(competitor)).Name, competitor.SportId));
            // 1500 cents must show as 15 with two decimals and the euro sign; the expected text is
            // formatted with the current culture, like the amount under test.
            Assert.Equal($"{15.0:0.00} €", competitor.PaidAmount);
        }

        [Fact]
        public void RefusedSignInIsReportedAndLeavesTheTabLoggedOut()
        {
            var viewModel = _container.Resolve<MobileViewViewModel>();

            viewModel.LoginCommand.Execute();

            // Errors must hold the login failure and nothing else.
            Assert.Equal(new[] { Properties.Resources.MobileError_LoginFailed }, _notifier.Errors);
            Assert.False(viewModel.LoggedIn);
        }
    }
}
