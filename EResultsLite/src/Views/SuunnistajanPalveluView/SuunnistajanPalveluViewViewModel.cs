/*
 * Drives the online service tab. It lists the individual events of the service's event series,
 * fetched when the program opens, when the service is activated and on request. The chosen event
 * becomes a new competition through NewSPCompetitionFileRequestEvent, or the open competition is
 * attached to it by taking the event's uuid as its Id; detaching clears the Id. The attach and
 * detach events tell the start list, the updater and the result senders.
 */
using System.Collections.ObjectModel;
using System.Linq;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;

namespace EResultsLite.Views.SuunnistajanPalveluView
{
	public class SuunnistajanPalveluViewViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly ISuunnistajanPalveluService _spService;
		private readonly IWorkplaceService _workplaceService;
		private SPEvent _selectedEvent;
		private string _errorMsg;

		public ObservableCollection<SPEvent> Events { get; } = new ObservableCollection<SPEvent>();

		public SPEvent SelectedEvent
		{
			get { return _selectedEvent; }
			set { SetProperty(ref _selectedEvent, value); }
		}

		public string ErrorMsg
		{
			get { return _errorMsg; }
			set { SetProperty(ref _errorMsg, value); }
		}

		public DelegateCommand RefreshCommand { get; }
		public DelegateCommand NewCompetitionCommand { get; }
		public DelegateCommand AttachCommand { get; }
		public DelegateCommand DetachCommand { get; }

		public SuunnistajanPalveluViewViewModel(IEventAggregator eventAggregator, ISuunnistajanPalveluService spService, IWorkplaceService workplaceService)
		{
			_eventAggregator = eventAggregator;
			_spService = spService;
			_workplaceService = workplaceService;

			RefreshCommand = new DelegateCommand(() => LoadEvents());
			NewCompetitionCommand = new DelegateCommand(OnNewCompetition);
			AttachCommand = new DelegateCommand(OnAttach);
			DetachCommand = new DelegateCommand(OnDetach);

			_eventAggregator.GetEvent<ProgramOpenedEvent>().Subscribe(LoadEvents, ThreadOption.UIThread);
			_eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(LoadEvents, ThreadOption.UIThread);
		}

		private async void LoadEvents(string na = "")
		{
			if (!await _spService.IsActivated())
			{
				return;
			}

			var (series, error) = await _spService.GetEvents();
			Events.Clear();
			ErrorMsg = error == SPErrors.None ? string.Empty : "Tapahtumien haku epäonnistui: " + error;
			series?.SelectMany(s => s.IndividualEvents).ToList().ForEach(Events.Add);
		}

		private void OnNewCompetition()
		{
			if (SelectedEvent == null)
			{
				return;
			}

			// The menu's new competition flow asks for the file and creates it with these data.
			_eventAggregator.GetEvent<NewSPCompetitionFileRequestEvent>().Publish(new Competition
			{
				Id = SelectedEvent.Uuid,
				Name = SelectedEvent.Name,
				Date = SelectedEvent.Start.ToString("d.M.yyyy"),
				Location = SelectedEvent.Location?.Address?.ToString()
			});
		}

		private void OnAttach()
		{
			var competition = _workplaceService.GetCompetitionData();
			if (SelectedEvent == null || competition == null)
			{
				return;
			}

			competition.Id = SelectedEvent.Uuid;
			_workplaceService.UpdateCompetitionData(competition);
			_eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Publish(string.Empty);
		}

		private void OnDetach()
		{
			var competition = _workplaceService.GetCompetitionData();
			if (competition == null)
			{
				return;
			}

			competition.Id = null;
			_workplaceService.UpdateCompetitionData(competition);
			_eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Publish(string.Empty);
		}
	}
}
