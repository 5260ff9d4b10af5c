/*
 * Polls the registration service for one event on a background task at a fixed interval and
 * announces each fetch through the event aggregator. Start records the event id and interval,
 * makes the next fetch due now and launches the loop. UpdateNow pulls the due time forward, and
 * Stop cancels the loop's token. The loop and these methods share _nextFetchTime and _token.
 */
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Views.StartView
{
    public class SuunnistajanPalveluUpdater : ISuunnistajanPalveluUpdater
    {
        private readonly ISuunnistajanPalveluService _spService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;
        private Task _updaterTask;
        private int _intervalInSeconds;
        /// <summary>
        /// UTC ticks after which the loop fetches next; written by the loop, Start and UpdateNow.
        /// </summary>
        private long _nextFetchTime;
        private string _eventId;

        public SuunnistajanPalveluUpdater(ISuunnistajanPalveluService spService, IEventAggregator eventAggregator, ILogger logger)
        {
            _spService = spService;
            _eventAggregator = eventAggregator;
            _logger = logger;
        }

        /// <summary>
        /// Starts the lookups from Suunnistajan Palvelu
        /// </summary>
        public void Start(string eventId, int intervalInSeconds)
        {
            // Cancels and disposes the previous token and waits on the previous task before the
            // fields are overwritten, so the earlier loop sees cancellation on its next check.
            if (_updaterTask != null)
            {
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                    _tokenSource.Dispose();
                    _tokenSource = null;
                }
                _updaterTask.Wait();
            }

            _eventId = eventId;
            _intervalInSeconds = intervalInSeconds;
            // Set to now so that the first poll, after its 100 ms sleep, fetches at once.
            _nextFetchTime = DateTime.UtcNow.Ticks;
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;

            _updaterTask = Task.Run(() => UpdaterLoop());
        }

        /// <summary>
        /// Stops the looped fetching from registrations. This still leaves the currently active fetch to complete.
        /// </summary>
        public void Stop()
        {
            if (_updaterTask != null && _tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
                _tokenSource = null;
            }
            
        }

        private async Task UpdaterLoop()
        {
            while (true)
            {
				// The token is checked only here, so a fetch that is already awaiting its result
				// still completes and publishes after cancellation.
				if (_token.IsCancellationRequested)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(100);
                    var currentTime = DateTime.UtcNow;
                    if (currentTime.Ticks > _nextFetchTime)
                    {
                        currentTime = DateTime.UtcNow;
                        // The due time is set before the fetch, so the interval counts from the
                        // start of the fetch: with 60 seconds, a fetch at 12:00:00 makes the next
                        // one due at 12:01:00, however long the first one takes.
                        _nextFetchTime = currentTime.AddSeconds(_intervalInSeconds).Ticks;
                        _eventAggregator.GetEvent<RegistrationsFetchStartedEvent>().Publish(string.Empty);
                        var ret = await _spService.GetRegistrations(_eventId);

                        if (ret.Item2 == SPErrors.None)
                        {
                            LogDuplicates(ret.Item1);
                            // Duplicates are logged first, then removed with
                            // DistinctSPRegistrationComparer before subscribers receive the list.
                            _eventAggregator.GetEvent<RegistrationsFetchedEvent>().Publish(ret.Item1.Distinct(new DistinctSPRegistrationComparer()).ToList());
                        }
                        else
                        {
                            _eventAggregator.GetEvent<RegistrationsFetchFailedEvent>().Publish(ret.Item2);
                            _logger.Error($"ilmoittautuneiden haku epäonnistui. Virhe {ret.Item2}");
                        }
                    }
                }
            }
        }

        private void LogDuplicates(List<SPRegistration> registrations)
        {
            // Groups by first name, last name and registration time; only groups with more than
            // one entry count, and their names are joined into one info log line.
            var duplicates = registrations.GroupBy(r => new { r.FirstName, r.LastName, r.RegistrationTime }).Where(g => g.Count() > 1);
            if (duplicates.Any())
            {
                var nameDuplicates = string.Join(",", duplicates.Select(d => d.Key.FirstName + " " + d.Key.LastName));
                _logger.Info($"Rastilipusta löytyi duplikaatteja: " + nameDuplicates);
            }
        }

		public void UpdateNow()
		{
			// Moves the due time to now, so the loop's strict greater-than test is met on its next
			// poll.
			_nextFetchTime = DateTime.UtcNow.Ticks;
		}
	}
}
