/*
 * Keeps the start screen's registration-fetch status in step with the background updater.
 * Competition and service events start or stop the updater through StartSPUpdater, while the
 * updater's fetch-started, fetched and failed events set Status, FetchOnGoing, ShowError and
 * ErrorMsg. Every subscription runs on the UI thread, so the handlers can set bound properties
 * even though the updater publishes from a worker task. _lastFetchTime is the shared state: it is
 * set on each successful fetch, cleared on competition load, and read by UpdateStatus to build the
 * status text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using EResultsLite.Rastilippu;
using EResultsLite.Views.StartView.StatusView;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;

namespace EResultsLite.Views.StartView.StatusView
{
    public class StatusViewViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
        private readonly ISuunnistajanPalveluUpdater _spUpdater;
        private readonly ISettingsService _settingsService;
        private readonly ISuunnistajanPalveluService _spService;
		private readonly IWorkplaceService _workplaceService;
		/// <summary>
		/// Local time of the last successful fetch; null means no fetch has succeeded since the
		/// competition was loaded.
		/// </summary>
		private DateTime? _lastFetchTime = null;
        private string _status;
        private bool _fetchOnGoing;
        private bool _showError;
        private string _errorMsg;

		public DelegateCommand FetchNowCommand { get; }

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public bool FetchOnGoing
        {
            get { return _fetchOnGoing; }
            set { SetProperty(ref _fetchOnGoing, value); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { SetProperty(ref _showError, value); }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetProperty(ref _errorMsg, value); }
        }

        public StatusViewViewModel(IEventAggregator eventAggregator, 
                                   ISuunnistajanPalveluUpdater spUpdater,
                                   IWorkplaceService workplaceService,
                                   ISettingsService settingsService,
                                   ISuunnistajanPalveluService spService)
        {
            _eventAggregator = eventAggregator;
            _spUpdater = spUpdater;
			_workplaceService = workplaceService;
			_settingsService = settingsService;
            _spService = spService;
            _eventAggregator.GetEvent<RegistrationsFetchStartedEvent>().Subscribe(OnSPRegistrationsFetchStarted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RegistrationsFetchedEvent>().Subscribe(OnSPRegistrationsFetched, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RegistrationsFetchFailedEvent>().Subscribe(OnSPRegistrationsFetchFailed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(OnSuunnistajanPalveluActivated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Subscribe(OnCompetitionAttachedToSuunnistajanPalvelu, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Subscribe(OnCompetitionDetachedFromSuunnistajanPalvelu, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);

			FetchNowCommand = new DelegateCommand(OnFetchNow);
            // Fills Status before any event arrives, giving the not-yet-fetched text.
            UpdateStatus();
        }

		private void OnCompetitionClosed(string na)
		{
			// Cancels the updater loop; a fetch that is already awaiting its result can still
			// finish and publish.
			_spUpdater.Stop();
		}

		private async void OnCompetitionLoaded(string na)
		{
			// Starts or restarts polling for the newly loaded competition, then clears the last
			// fetch time so the status shows the not-yet-fetched text for this file.
			await StartSPUpdater();
            _lastFetchTime = null;
            UpdateStatus();
		}

		private void OnFetchNow()
		{
            // Marks the fetch busy at once, and the fetched or failed handler clears the flag.
            // UpdateNow only moves the updater's next fetch time to now, so the fetch itself
            // happens on the updater's next poll, within about 100 ms.
            FetchOnGoing = true;
			_spUpdater.UpdateNow();
		}

		private async Task StartSPUpdater()
        {
            var competition = _workplaceService.GetCompetitionData();
            // Polling starts only when a competition is open, has a non-empty Id and the service
            // reports itself activated; otherwise nothing changes. Start cancels any earlier loop
            // first, so repeated load, activation or attach events restart polling.
            if (competition != null && !string.IsNullOrEmpty(competition.Id) && await _spService.IsActivated())
            {
                _spUpdater.Start(competition.Id, _settingsService.GetSuunnistajanPalveluUpdateInterval());
            }
        }

		private void OnCompetitionDetachedFromSuunnistajanPalvelu(string na)
		{
            _spUpdater.Stop();
        }

		private async void OnSuunnistajanPalveluActivated(string na)
		{
            await StartSPUpdater();
        }

		private async void OnCompetitionAttachedToSuunnistajanPalvelu(string na)
		{
            await StartSPUpdater();
        }

		private void OnSPRegistrationsFetchFailed(SPErrors error)
		{
            // Rewrites Status from the kept last success time, which replaces the fetching text;
            // the previous success time stays shown beside the error.
            UpdateStatus();
            FetchOnGoing = false;
            ShowError = true;
            ResolveErrorMsg(error);
		}

		private void OnSPRegistrationsFetched(List<SPRegistration> obj)
		{
            // Records local wall-clock time, which UpdateStatus shows with ToLongTimeString.
            _lastFetchTime = DateTime.Now;
            UpdateStatus();
            FetchOnGoing = false;
            ShowError = false;
        }

		private void OnSPRegistrationsFetchStarted(string na)
		{
            Status = "Haetaan ilmoittautuneita.";
            FetchOnGoing = true;
        }

        private void UpdateStatus()
        {
            if (!_lastFetchTime.HasValue)
            {
                Status = "Ilmoittautuneet haettu viimeksi: ei vielä haettu kilpailutiedoston avauksen jälkeen.";
            }
            else
            {
                // For example, a fetch at 14:05:32 shows as that time in the current culture's
                // long time format, and the date is not shown.
                Status = "Ilmoittautuneet haettu viimeksi: " + _lastFetchTime.Value.ToLongTimeString();
            }
        }

        private void ResolveErrorMsg(SPErrors error)
        {
            // Maps each of the three known SPErrors values to its own message; any other value
            // falls to the generic unknown-error text.
            switch (error)
            {
                case SPErrors.ConnectionError:
                    ErrorMsg = "Edellinen haku epäonnistui: yhteysvirhe";
                    break;
                case SPErrors.InvalidToken:
                    ErrorMsg = "Edellinen haku epäonnistui: virheellinen avain";
                    break;
                case SPErrors.NoEventFoundWithGivenKey:
                    ErrorMsg = "Edellinen haku epäonnistui: tapahtumaa ei löytynyt";
                    break;
                default:
                    ErrorMsg = "Edellinen haku epäonnistui: tuntematon virhe";
                    break;
            }
        }
    }
}
