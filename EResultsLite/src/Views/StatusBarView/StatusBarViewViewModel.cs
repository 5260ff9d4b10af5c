/*
 * Feeds the status bar from competition, card reader and count events, all handled on the UI
 * thread. Saving and loading events show the progress text they carry, and saved, loaded or closed
 * events hide it again. Starter and result counts are read from the person and results services on
 * load and whenever counts change. Closing a competition resets the file name, the loaded flag and
 * the card reader display.
 */
using System;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;

using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Prism.Events;

namespace EResultsLite.Views.StatusBarView
{
	public class StatusBarViewViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IPersonService _personService;
		private readonly IResultsService _resultsService;

		private bool _competitionLoaded;
		private string _cardReaderText;
		private bool _cardReaderConnected;
		private bool _showProgress;
		private string _progressText;
		private string _competitionFile;
		private int _starters;
		private int _results;

		public bool CompetitionLoaded { get => _competitionLoaded; set => SetProperty(ref _competitionLoaded, value); }
		public string CardReaderText { get => _cardReaderText; set => SetProperty(ref _cardReaderText, value); }
		public bool CardReaderConnected { get => _cardReaderConnected; set => SetProperty(ref _cardReaderConnected, value); }
		public bool ShowProgress { get => _showProgress; set => SetProperty(ref _showProgress, value); }
		public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
		public string CompetitionFile { get => _competitionFile; set => SetProperty(ref _competitionFile, value); }
		public int Starters { get => _starters; set => SetProperty(ref _starters, value); }
		public int Results { get => _results; set => SetProperty(ref _results, value); }

		public StatusBarViewViewModel(IPersonService personService, IResultsService resultsService, IEventAggregator eventAggregator)
		{
			_personService = personService;
			_resultsService = resultsService;
			_eventAggregator = eventAggregator;
			_eventAggregator.GetEvent<CompetitionSavingEvent>().Subscribe(OnCompetitionSavingEvent, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionSavedEvent>().Subscribe(OnCompetitionSavedEvent, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionLoadingEvent>().Subscribe(OnCompetitionLoadingEvent, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoadedEvent, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CardReaderStatusChangedEvent>().Subscribe(OnCardReaderStatusChangedEvent, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitorCountsChangedEvent>().Subscribe(OnCompetitorCountsChanged, ThreadOption.UIThread);
		}

		private void OnCompetitorCountsChanged(string na)
		{
			// Both counts are read again from the services rather than taken from the event, whose
			// string payload is ignored.
			Starters = _personService.GetPersonsCount();
			Results = _resultsService.GetResultsCount();
		}

		private void OnCardReaderStatusChangedEvent(CardReaderStatusChangedEventArgs status)
		{
			// The label is rebuilt from the resource string on each status change, so it is empty
			// until the first reader event and again after a close.
			CardReaderText = Properties.Resources.CardReader + " :";
			CardReaderConnected = status.Connected;
		}

		private void OnShellProgressEndEvent(string na)
		{
			ShowProgress = false;
		}

		private void OnCompetitionLoadingEvent(string progressText)
		{
			ProgressText = progressText;
			ShowProgress = true;
		}

		private void OnCompetitionSavingEvent(string progressText)
		{
			ProgressText = progressText;
			ShowProgress = true;
		}

		private void OnCompetitionSavedEvent(string competitionName)
		{
			// Saving leaves the file name and counts unchanged; only the progress indicator is
			// hidden.
			ShowProgress = false;
		}

		private void OnCompetitionLoadedEvent(string competitionName)
		{
			// The event's payload is shown as the competition file name.
			CompetitionFile = competitionName;
			Starters = _personService.GetPersonsCount();
			Results = _resultsService.GetResultsCount();
			CompetitionLoaded = true;
			// Hides any progress that OnCompetitionLoadingEvent showed.
			ShowProgress = false;
		}

		private void OnCompetitionClosed(string na)
		{
			// Resets the competition-specific display; Starters and Results keep their last values
			// until the next load or count change.
			CompetitionLoaded = false;
			CompetitionFile = string.Empty;
			CardReaderText = string.Empty;
			CardReaderConnected = false;
			ShowProgress = false;
		}
	}
}
