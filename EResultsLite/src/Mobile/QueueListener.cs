/*
 * Polls a cloud storage queue for phone sign-ups while a competition is loaded and a queue address
 * is known, and feeds them to the mobile service and the person register. Prism events drive it.
 * Login and competition events set the queue address and a cloned competition under a shared lock,
 * and a receive-state event starts or stops polling. Each poll is one run of ReadQueue, triggered
 * by a private ReadQueueEvent that the method publishes again after a 15-second wait. The loop
 * therefore lives as a chain of background-thread event handlers, which ends when the token source
 * is cancelled.
 */
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Mobile
{
    public class QueueListener : IMobileQueueListener
    {
        private const int PollingIntervalSeconds = 15;

        private readonly IEventAggregator _eventAggregator;
        private readonly IWorkplaceService _workplaceService;
        private readonly IMobileService _mobileService;
        private readonly ILogger _logger;
        private readonly INotifierService _notifier;
        private readonly IPersonRegisterService _personRegisterService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// This lock is shared by every instance and guards _queueSas, _currentCompetition,
        /// _running and the token source, which the background-thread handlers read and change.
        /// </summary>
        private readonly static object Lock = new object();

        /// <summary>
        /// The flag is reset on each Start, so the wrong-version warning is shown at most once per
        /// receive session.
        /// </summary>
        private bool _showVersionMessage;
        private string _queueSas;
        private Competition _currentCompetition;
        private bool _running;
        private CancellationTokenSource _cancelTokenSource;

        public QueueListener(
            IEventAggregator eventAggregator,
            IWorkplaceService workplaceService,
            IMobileService mobileService,
            INotifierService notifier,
            ILogger logger,
            IPersonRegisterService personRegisterService,
            ISettingsService settingsService)
        {
            _eventAggregator = eventAggregator;
            _workplaceService = workplaceService;
            _mobileService = mobileService;
            _notifier = notifier;
            _logger = logger;
            _personRegisterService = personRegisterService;
            _settingsService = settingsService;

            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<LoggedInEvent>().Subscribe(OnLoggedIn, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<LoggedOutEvent>().Subscribe(OnLoggedOut, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<ChangeMobileReceiveState>().Subscribe(OnChangeReceiveStateRequest, ThreadOption.BackgroundThread);
            
            _eventAggregator.GetEvent<ReadQueueEvent>().Subscribe(ReadQueue, ThreadOption.BackgroundThread);
        }

        private void OnChangeReceiveStateRequest(bool start)
        {
            if (start)
            {
                _logger.Info($"{nameof(OnChangeReceiveStateRequest)}() : Mobile Receive Started");
                Start();
            }
            else
            {
                _logger.Info($"{nameof(OnChangeReceiveStateRequest)}() : Mobile Receive Stopped");
                Stop();
            }
        }

        /// <summary>
        /// Polling is stopped before the queue address is cleared. A later login only stores a new
        /// address and does not restart receiving.
        /// </summary>
        private void OnLoggedOut(string na)
        {
            Stop();
            lock (Lock)
            {
                _queueSas = null;
            }
        }

        private void OnLoggedIn(string queueSas)
        {
            lock (Lock)
            {
                _queueSas = queueSas;
            }
        }

        private void OnCompetitionClosed(string na)
        {
            lock (Lock)
            {
                _currentCompetition = null;
            }
            Stop();
        }

        /// <summary>
        /// Loading a competition stops any running receive, which then needs a new start request.
        /// The listener stores a clone rather than the workplace's own object.
        /// </summary>
        private void OnCompetitionLoaded(string na)
        {
            Stop();
            var comp = _workplaceService.GetCompetitionData();
            lock (Lock)
            {
                _currentCompetition = comp.Clone();
            }
        }

        /// <summary>
        /// Cancelling wakes a pending delay or queue call in ReadQueue so the loop ends. The
        /// state-changed event is published only when the listener was running, so repeated stops
        /// stay silent.
        /// </summary>
        private void Stop()
        {
            lock (Lock)
            {
                if (_cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
                {
                    _cancelTokenSource.Cancel();
                }

                bool changed = _running;
                _running = false;
                if (changed)
                    _eventAggregator.GetEvent<MobileReceiveStateChanged>().Publish(false);
            }
        }

        private void Start()
        {
            lock (Lock)
            {
                // Nothing starts unless both a queue address and a competition are present;
                // otherwise the request is ignored and no state event is published.
                if (_queueSas != null && _currentCompetition != null)
                {
                    if (_cancelTokenSource != null)
                    {
                        // A fresh token source is needed because a cancelled one cannot be reset.
                        _cancelTokenSource.Dispose();
                        _cancelTokenSource = null;
                    }
                    _cancelTokenSource = new CancellationTokenSource();
                    _showVersionMessage = true;

                    _running = true;
                    // Publishing ReadQueueEvent instead of calling ReadQueue directly runs the
                    // first poll on a background thread, outside this lock.
                    _eventAggregator.GetEvent<ReadQueueEvent>().Publish(string.Empty);
                    _eventAggregator.GetEvent<MobileReceiveStateChanged>().Publish(true);
                }
            }
        }

        /// <summary>
        /// This private event is used only to schedule the next poll of the queue.
        /// </summary>
        private class ReadQueueEvent : PubSubEvent<string> { }

        /// <summary>
        /// The method is async void because it is an event handler, so every exception is caught
        /// inside it; none could reach a caller.
        /// </summary>
        private async void ReadQueue(string na)
        {
            CancellationToken cancelToken = CancellationToken.None;
            try
            {
                Competition currentCompetition;
                string queueSas;
                // The address, the token and a clone of the competition are copied under the lock,
                // so the rest of the pass works on stable values even if events change the fields
                // meanwhile.
                lock (Lock)
                {
                    if (_queueSas == null || _currentCompetition == null)
                    {
                        return;
                    }
                    if (_cancelTokenSource != null && _cancelTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    
                    queueSas = _queueSas;
                    cancelToken = _cancelTokenSource.Token;
                    currentCompetition = _currentCompetition.Clone();
                }
                var queue = new CloudQueue(new Uri(queueSas));

                var messages = new List<MobileQueueContent>();
                var queueMessages = new List<CloudQueueMessage>();
                // The queue is drained one message at a time until GetMessageAsync returns null,
                // and all matching sign-ups are collected before any of them is processed.
                CloudQueueMessage message = await queue.GetMessageAsync(cancelToken);
                while (message != null)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }
                    // Each message is deleted only after the pass has handled it; messages for
                    // other competitions, with the wrong version or with unreadable content are
                    // then removed from the queue and only logged. A pass that is cancelled or
                    // fails before that leaves its messages in the queue, which shows them again
                    // once their visibility timeout has passed.
                    queueMessages.Add(message);

                    try
                    {
                        var mobileRegistration = JsonConvert.DeserializeObject<MobileQueueContent>(message.AsString);
                        if (mobileRegistration.IsMessageForCurrentCompetition(currentCompetition))
                        {
                            messages.Add(mobileRegistration);
                        }
                        else
                        {
                            // A mismatching major version is reported to the user at most once per
                            // session. Any other mismatch is logged as a message for a different
                            // competition.
                            if (mobileRegistration.MessageVersionMajor != MobileQueueContent.CurrentVersionMajor)
                            {
                                _logger.Info($"Current MobileQueueContent version is {MobileQueueContent.CurrentVersionMajor}.{MobileQueueContent.CurrentVersionMinor}, got message with version {mobileRegistration.MessageVersionMajor}.{mobileRegistration.MessageVersionMinor}.");
                                if (_showVersionMessage)
                                {
                                    _notifier.Warning(Properties.Resources.MobileError_IncorrectVersion);
                                    _showVersionMessage = false;
                                }
                            }
                            else
                            {
                                _logger.Info($"Received message for competition {mobileRegistration.ToString()}, but current competition is {currentCompetition.ToString()}.");
                            }
                        }
                    }
                    catch
                    {
                        _logger.Error($"Could not deserialize MobileQueueContent: {message.AsString}");
                    }

                    message = await queue.GetMessageAsync(cancelToken);
                }

                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                if (messages.Any())
                {
                    // Registrations are merged into the courses first. Then each sign-up marked
                    // AddToRegister is added to the person register, unless a person with the same
                    // name, club and type already exists.
                    await _mobileService.UpsertMobileRegistrations(messages, cancelToken);
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    foreach (var msg in messages.Where(m => m.AddToRegister))
                    {
                        if (!(await _personRegisterService.Exists(msg.Name, msg.Club, msg.GetCompetitorType())))
                        {
                            var p = msg.ToPersonRegister();
                            // The stored card is set to 0 for no-time sign-ups, and for rental
                            // cards when the setting says loan cards are not saved. For example,
                            // rental card 12345 with that setting off is stored as 0.
                            var card = p.Card;
                            if (msg.NoTime)
                            {
                                card = 0;
                            }
                            if (msg.RentalCard && !_settingsService.GetSaveLoanCardsToRegister())
                            {
                                card = 0;
                            }
                            await _personRegisterService.AddPersonAsync(p, card);
                        }
                    }

                    _eventAggregator.GetEvent<MobileRegistrationsReceived>().Publish(string.Empty);
                }

                // Handled messages are deleted even if Stop comes meanwhile, so that none is
                // handled twice.
                foreach (var handled in queueMessages)
                {
                    await queue.DeleteMessageAsync(handled, CancellationToken.None);
                }

                // ContinueWith swallows the cancellation of the delay, so a Stop during the wait
                // ends the loop through the check below rather than through an exception.
                await Task.Delay(PollingIntervalSeconds * 1000, cancelToken).ContinueWith(tsk => { });

                if (!cancelToken.IsCancellationRequested)
                {
                    _eventAggregator.GetEvent<ReadQueueEvent>().Publish(string.Empty);
                }
            }
            catch (StorageException e) when (e.RequestInformation.HttpStatusCode == (int)System.Net.HttpStatusCode.Forbidden)
            {
                // On a 403 response from storage the user is told and receiving stops, so the loop
                // is not rescheduled.
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifier.Error(Properties.Resources.MobileError_NotAuthorizedForReceive);
                Stop();
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                // Other errors are retried after the same interval, unless Stop was called in the
                // meantime; a later Start schedules its own pass.
                await Task.Delay(PollingIntervalSeconds * 1000);
                if (!cancelToken.IsCancellationRequested)
                {
                    _eventAggregator.GetEvent<ReadQueueEvent>().Publish(string.Empty);
                }
            }
        }
    }
}
