/*
 * Drives two start screen flags from application events. SuunnistajanPalveluActive becomes true
 * only through UpdateSuunnistajanPalveluActive, when the open competition has a non-empty Id and
 * the service is activated, and becomes false on detach or close. AddViewExpanded starts expanded
 * and is expanded again whenever a card read starts.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using System.Windows.Threading;

namespace EResultsLite.Views.StartView
{
	public class StartViewViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IWorkplaceService _workplaceService;

		private readonly ISuunnistajanPalveluService _spService;

		private bool _addViewExpanded;
		private bool _suunnistajanPalveluActive;

		public bool AddViewExpanded
		{
			get { return _addViewExpanded; }
			set { SetProperty(ref _addViewExpanded, value); }
		}

		public bool SuunnistajanPalveluActive
		{
			get { return _suunnistajanPalveluActive; }
			set { SetProperty(ref _suunnistajanPalveluActive, value); }
		}

		public StartViewViewModel(IEventAggregator eventAggregator,
								IWorkplaceService workplaceService,
								ISuunnistajanPalveluService spService)
		{
			_eventAggregator = eventAggregator;
			_workplaceService = workplaceService;
			_spService = spService;

			_addViewExpanded = true;

			_eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(UpdateSuunnistajanPalveluActive, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Subscribe((na) => SuunnistajanPalveluActive = false, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Subscribe(UpdateSuunnistajanPalveluActive, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(UpdateSuunnistajanPalveluActive, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe((na) => SuunnistajanPalveluActive = false, ThreadOption.UIThread);

			// Reopens the add view each time a card read starts, even if it was collapsed.
			_eventAggregator.GetEvent<CardReadStartEvent>().Subscribe(OnCardRead, ThreadOption.UIThread);
		}

		private void OnCardRead(CardData data)
		{
			AddViewExpanded = true;
		}

		/// <summary>
		/// Only ever sets the flag to true; if the check fails, the previous value stays, so
		/// clearing relies on the detach and close handlers.
		/// </summary>
		private async void UpdateSuunnistajanPalveluActive(string na)
		{
			var competition = _workplaceService.GetCompetitionData();
			if(competition != null && !string.IsNullOrEmpty(competition.Id) && await _spService.IsActivated())
			{
				SuunnistajanPalveluActive = true;
			}
		}
		


	}
}
