/*
 * Acts as the main window's code-behind hub. The constructor subscribes handlers to Prism
 * event-aggregator events, all but the CompetitionLoadedEvent handler on the UI thread, and most
 * handlers show a WPF or Windows Forms dialog and pass the user's answer back through a callback
 * carried in the event payload. Card reads are sent on as CardReadResultEvent or
 * CardReadStartEvent; the choice comes from person data when automatic tab selection is on,
 * otherwise from the selected tab. The _discardCardEvents flag is raised around modal dialogs so
 * that reads arriving meanwhile are dropped. _currentCompetition tracks the loaded file, and
 * switching files or closing first publishes CompetitionClosedEvent and a background saver stop
 * request.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Logger;
using System;
using System.Threading.Tasks;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Microsoft.Win32;
using Prism.Events;
using System.Linq;
using EResultsLite.Rastilippu;

namespace EResultsLite
{
	public partial class Shell
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IQueryDialogService _queryDialogService;
		private readonly IPersonService _personService;
		private readonly ISettingsService _settings;
		private readonly ILogger _logger;
		private readonly ISuunnistajanPalveluService _spService;
		/// <summary>
		/// At most one simulator window is kept; the field is null when none is open and is reset
		/// by the window's Closed handler.
		/// </summary>
		private Views.CardReaderSimulatorWindow.CardReaderSimulatorWindow _simulatorWindow;
		/// <summary>
		/// Path of the loaded competition file, set from CompetitionLoadedEvent and cleared to
		/// empty when the competition is closed; null or whitespace means nothing is loaded, which
		/// lets SelectFile and RibbonWindow_Closing skip the close-and-stop-saver step.
		/// </summary>
		private string _currentCompetition;
		/// <summary>
		/// While true, OnCardRead returns at once, so a card read while a modal dialog is open is
		/// ignored instead of being routed to a tab behind it.
		/// </summary>
		private bool _discardCardEvents;

		public Shell(IQueryDialogService queryDialogService, IEventAggregator eventAggregator, IPersonService personService, ISettingsService settings, ISuunnistajanPalveluService spService, ILogger logger)
		{
			InitializeComponent();

			_queryDialogService = queryDialogService;
			_eventAggregator = eventAggregator;
			_personService = personService;
			_settings = settings;
			_spService = spService;
			_logger = logger;
			// UIThread makes Prism marshal publishes from other threads onto the dispatcher, which
			// these handlers need because they create windows and change tab selection.
			_eventAggregator.GetEvent<NewCompetitionFileRequestEvent>().Subscribe(NewCompetitionFileRequested, ThreadOption.UIThread);
			_eventAggregator.GetEvent<OpenCompetitionFileRequestEvent>().Subscribe(OpenCompetitionFileRequested, ThreadOption.UIThread);
			_eventAggregator.GetEvent<SaveCompetitionFileAsRequestEvent>().Subscribe(SaveCompetitionFileAsRequested, ThreadOption.UIThread);
			_eventAggregator.GetEvent<CloseProgramRequestEvent>().Subscribe(s => Close(), ThreadOption.UIThread);
			_eventAggregator.GetEvent<ConfirmRequestEvent>().Subscribe(OnConfirm, ThreadOption.UIThread);
			_eventAggregator.GetEvent<ConfirmWithResultRequestEvent>().Subscribe(OnConfirmWithResult, ThreadOption.UIThread);
			_eventAggregator.GetEvent<TextQueryEvent>().Subscribe(OnTextQuery, ThreadOption.UIThread);
			_eventAggregator.GetEvent<ShowSplitTimesWindowEvent>().Subscribe(OnShowSplitTimes, ThreadOption.UIThread);
			_eventAggregator.GetEvent<ShowSimulatorWindowEvent>().Subscribe(OnShowSimulator, ThreadOption.UIThread);
			_eventAggregator.GetEvent<ShowNewResultWindow>().Subscribe(OnShowNewResultWindow, ThreadOption.UIThread);
			_eventAggregator.GetEvent<NewManualResultEvent>().Subscribe(OnNewManualResult, ThreadOption.UIThread);
			_eventAggregator.GetEvent<FolderSelectRequestEvent>().Subscribe(OnFolderSelectRequested, ThreadOption.UIThread);
			_eventAggregator.GetEvent<SaveFilePathRequestEvent>().Subscribe(OnSaveFilePathRequested, ThreadOption.UIThread);
			_eventAggregator.GetEvent<OpenFilePathRequestEvent>().Subscribe(OnOpenFilePathRequested, ThreadOption.UIThread);
			// Runs on a background thread and only stores the path.
			_eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(filePath => _currentCompetition = filePath, ThreadOption.BackgroundThread);
			// Gives the requester's callback the Windows Forms control hosted inside this WPF
			// window, to use as a parent control.
			_eventAggregator.GetEvent<SportIdentControlParentRequestEvent>().Subscribe((Action<System.Windows.Forms.Control> callback) => callback(SportIdentControlHost), ThreadOption.UIThread);
			_eventAggregator.GetEvent<CardReadEvent>().Subscribe(OnCardRead, ThreadOption.UIThread);
			_eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(OnSuunnistajanPalveluActivated, ThreadOption.UIThread);
			_eventAggregator.GetEvent<ProgressDialogWorkRequiredEvent>().Subscribe(OnProgressDialogRequired, ThreadOption.UIThread);
			_eventAggregator.GetEvent<TipDialogEvent>().Subscribe(OnTipDialogRequired, ThreadOption.UIThread);
			_eventAggregator.GetEvent<IofImportRequestEvent>().Subscribe(OnIofImportDialogRequested, ThreadOption.UIThread);

			// The online-service tab starts hidden; UpdateSuunnistajanPalvelu adds it back once
			// the service reports it is activated.
			TabControl.Items.Remove(SuunnistajanPalveluTab);
		}

		private void OnIofImportDialogRequested(IofImportRequestObject data)
		{
			// Switches to the course tab first; the callback gets the chosen file and the
			// FinnishControlNumber choice only when the dialog was not cancelled.
			TabControl.SelectedItem = CourseTab;
			var dlg = new Views.QueryForms.IofImportWindow { Owner = this };
			dlg.ShowDialog();
			if (!dlg.Cancelled) data.Callback(dlg.SelectedFilePath, dlg.FinnishControlNumber);
		}

		private void OnProgressDialogRequired(Views.ProgressDialog.IProgressWorker worker)
		{
			var dlg = new Views.ProgressDialog.ProgressDialog(worker) { Owner = this };
			dlg.ShowDialog();
		}

		private void OnTipDialogRequired(TipDialogEventData data)
		{
			var dlg = new Views.TipDialog.TipDialog(data.TipText, data.DontShowAgainProperty) { Owner = this };

			// The dialog decides from its dont-show-again property whether to appear; TipDismissed
			// is invoked either way, so the caller continues even when the tip is suppressed.
			if (dlg.TipShouldBeShown()) dlg.ShowDialog();

			data.TipDismissed?.Invoke();
		}

		/// <summary>
		/// The payload is unused; the event only triggers a fresh activation check.
		/// </summary>
		private async void OnSuunnistajanPalveluActivated(string na)
		{
			await UpdateSuunnistajanPalvelu();
		}

		private async void OnCardRead(CardData data)
		{
			if (_discardCardEvents) return;

			if (_settings.GetAutomaticTabSelection())
			{
				// Routing rule: a person on this card who has started but has no result status
				// sends it to results; otherwise a registered person on the card who has not
				// started sends it to start; anything else asks the user. Example: card 123456
				// owned by a started runner with no result selects ResultsTab and, after 200 ms,
				// publishes CardReadResultEvent.
				if (_personService.Find(data.CardNo).Any(p => !p.ResultStatus.HasValue && p.SetAsStarted.HasValue))
				{
					ResultsTab.IsSelected = true;
					// The await yields before publishing, so the tab switch and the
					// ActiveTabChangedEvent it raises are processed first.
					await Task.Delay(200);
					_eventAggregator.GetEvent<CardReadResultEvent>().Publish(data);
				}
				else if (_personService.FindRegistered(data.CardNo).Any(p => !p.SetAsStarted.HasValue))
				{
					StartTab.IsSelected = true;
					await Task.Delay(200);
					_eventAggregator.GetEvent<CardReadStartEvent>().Publish(data);
				}
				else
				{
					_discardCardEvents = true;
					await QueryCardReadTarget(data);
					_discardCardEvents = false;
				}
			}
			else
			{
				// Without automatic selection a read goes only to the results or start tab that is
				// currently selected; on any other tab it is dropped.
				if (ResultsTab.IsSelected) _eventAggregator.GetEvent<CardReadResultEvent>().Publish(data);
				if (StartTab.IsSelected) _eventAggregator.GetEvent<CardReadStartEvent>().Publish(data);
			}
		}

		/// <summary>
		/// Whenever the dialog's ResultsTabSelected is false, the card goes to start handling.
		/// </summary>
		private async Task QueryCardReadTarget(CardData data)
		{
			_discardCardEvents = true;
			var dlg = new Views.TabSelectionForm.TabSelectionForm { Owner = this };
			dlg.ShowDialog();
			_discardCardEvents = false;

			if (dlg.ResultsTabSelected)
			{
				ResultsTab.IsSelected = true;
				await Task.Delay(200);
				_eventAggregator.GetEvent<CardReadResultEvent>().Publish(data);
			}
			else
			{
				StartTab.IsSelected = true;
				await Task.Delay(200);
				_eventAggregator.GetEvent<CardReadStartEvent>().Publish(data);
			}
		}

		/// <summary>
		/// Callbacks here run only on OK; on cancel the requester is never called back.
		/// </summary>
		private static void OnOpenFilePathRequested(FileRequestObject request)
		{
			using var dlg = new System.Windows.Forms.OpenFileDialog { Filter = request.FileFilter };
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) request.Callback(dlg.FileName);
		}

		private static void OnSaveFilePathRequested(FileRequestObject request)
		{
			using var dlg = new System.Windows.Forms.SaveFileDialog { Filter = request.FileFilter };
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) request.Callback(dlg.FileName);
		}

		private static void OnFolderSelectRequested(Action<string> callback)
		{
			using var fbd = new System.Windows.Forms.FolderBrowserDialog();
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) callback(fbd.SelectedPath);
		}

		/// <summary>
		/// Acts only while the results tab is selected. A copy with a blank name serves just as a
		/// course template: its course is preselected and the person is dropped, so the window
		/// opens empty with that course; null opens a fully blank window.
		/// </summary>
		private void OnNewManualResult(Person copyData)
		{
			if (ResultsTab.IsSelected)
			{
				var person = copyData;
				string copyCourse = null;
				if (copyData != null && string.IsNullOrWhiteSpace(copyData.Name))
				{
					copyCourse = copyData.Course;
					person = null;
				}
				_discardCardEvents = true;
				var dlg = new Views.NewResultWindow.NewResultWindow(person, copyCourse, _queryDialogService) { Owner = this };
				dlg.ShowDialog();
				_discardCardEvents = false;
			}
		}

		/// <summary>
		/// Opens the result window prefilled from card data, again only on the results tab.
		/// </summary>
		private void OnShowNewResultWindow(CardData data)
		{
			if (ResultsTab.IsSelected)
			{
				_discardCardEvents = true;
				var dlg = new Views.NewResultWindow.NewResultWindow(data, _queryDialogService) { Owner = this };
				dlg.ShowDialog();
				_discardCardEvents = false;
			}
		}

		private void OnShowSimulator(string na)
		{
			// Places the simulator flush with the main window's top-right corner: main Left 100
			// and Width 1200 with a 300-wide simulator gives Left 1000.
			if (_simulatorWindow != null) return;

			var mainWindow = System.Windows.Application.Current.MainWindow;
			// ReSharper disable once PossibleNullReferenceException
			_simulatorWindow = new Views.CardReaderSimulatorWindow.CardReaderSimulatorWindow { Top = mainWindow.Top };
			_simulatorWindow.Left = mainWindow.Left + mainWindow.Width - _simulatorWindow.Width;
			_simulatorWindow.Show();
			_simulatorWindow.Closed += (sender, args) => _simulatorWindow = null;
		}

		private void OnShowSplitTimes(Guid competitorId)
		{
			_discardCardEvents = true;
			var dlg = new Views.SplitTimesWindow.SplitTimesWindow(competitorId) { Owner = this };
			dlg.ShowDialog();
			_discardCardEvents = false;
		}

		private void OpenCompetitionFileRequested(Action<string> callback)
		{
			// Open and new competition both go through SelectFile, which applies the competition
			// file filter and handles closing a loaded competition.
			SelectFile(callback, new OpenFileDialog());
		}

		private void SaveCompetitionFileAsRequested(Action<string> callback)
		{
			// Save-as does not go through SelectFile, so the callback gets the path without the
			// current competition being closed.
			var dlg = new SaveFileDialog { Filter = "EResults Lite (*.json)|*.json|EResults Lite (*.xml)|*.xml" };
			var result = dlg.ShowDialog();
			if (result.HasValue && result.Value) callback(dlg.FileName);
		}

		private void NewCompetitionFileRequested((Common.Model.Competition competition, Action<string, Common.Model.Competition> callback) data)
		{
			// The tuple carries the competition to create; the chosen path is passed to the
			// callback together with it.
			SelectFile(file => data.callback(file, data.competition), new SaveFileDialog());
		}

		/// <summary>
		/// The callback runs only for OK or Yes; any other answer does nothing.
		/// </summary>
		private static void OnConfirm(ConfirmObject confirm)
		{
			var answer = System.Windows.MessageBox.Show(confirm.Message, "EResults Lite",
				confirm.Buttons, confirm.Image);
			if (confirm.ConfirmedCallback != null && (answer == System.Windows.MessageBoxResult.OK ||
				answer == System.Windows.MessageBoxResult.Yes))
				confirm.ConfirmedCallback();
		}

		private void OnTextQuery(TextQueryObject queryObject)
		{
			var queryWindow = new Views.QueryForms.TextQueryWindow(queryObject.Title) { Owner = this };
			queryWindow.ShowDialog();
			if(!queryWindow.Cancelled) queryObject.SelectedTextCallback(queryWindow.EnteredText);
		}

		/// <summary>
		/// Maps Yes, No and Cancel to true, false and null; any other result, such as OK, calls no
		/// callback.
		/// </summary>
		private void OnConfirmWithResult(ConfirmWithResultObject confirm)
		{
			_discardCardEvents = true;
			var answer = System.Windows.MessageBox.Show(confirm.Message, "EResults Lite",
				confirm.Buttons, System.Windows.MessageBoxImage.Question);
			_discardCardEvents = false;
			switch (answer)
			{
				case System.Windows.MessageBoxResult.Yes:
					confirm.ConfirmedCallback(true);
					break;
				case System.Windows.MessageBoxResult.No:
					confirm.ConfirmedCallback(false);
					break;
				case System.Windows.MessageBoxResult.Cancel:
					confirm.ConfirmedCallback(null);
					break;
			}
		}

		/// <summary>
		/// After a confirmed dialog: with nothing loaded the callback runs at once; with a
		/// different file loaded the competition is closed and the callback travels with the saver
		/// stop request; choosing the loaded file again, compared case-insensitively, does nothing.
		/// </summary>
		private void SelectFile(Action<string> callback, FileDialog dlg)
		{
			dlg.Filter = "EResults Lite (*.json)|*.json|EResults Lite (*.xml)|*.xml";
			var result = dlg.ShowDialog();
			if (result.HasValue && result.Value)
			{
				if (string.IsNullOrWhiteSpace(_currentCompetition))
				{
					callback(dlg.FileName);
				}
				else if (string.Compare(_currentCompetition, dlg.FileName, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					_currentCompetition = string.Empty;
					_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
					// The callback is the stop request's payload instead of being called here, so
					// opening the new file is left to the saver's stop handling.
					_eventAggregator.GetEvent<BackgroundSaverStopRequestEvent>().Publish(() => callback(dlg.FileName));
				}
			}
		}

		private async void RibbonWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			_logger.Info("--- PROGRAM OPENED ---");
			// Announces the tab selected at startup so subscribers learn the active tab before any
			// change.
			PublishSelectedTabPageEvent();
			ResultWriters.HtmlTemplates.ReadTemplatesAsync(_logger);
			await UpdateSuunnistajanPalvelu();
			// ProgramOpenedEvent is published only after the activation check has finished.
			_eventAggregator.GetEvent<ProgramOpenedEvent>().Publish(string.Empty);
		}

		private async Task UpdateSuunnistajanPalvelu()
		{
			// Adds or removes the tab to match the service state; the Contains checks keep it from
			// being added twice or removed when absent.
			if (await _spService.IsActivated())
			{
				if (!TabControl.Items.Contains(SuunnistajanPalveluTab)) TabControl.Items.Add(SuunnistajanPalveluTab);
			}
			else
			{
				if (TabControl.Items.Contains(SuunnistajanPalveluTab)) TabControl.Items.Remove(SuunnistajanPalveluTab);
			}
		}

		private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_simulatorWindow?.Close();
			_simulatorWindow = null;

			// With a competition loaded the close is cancelled, the competition is cleared and
			// Close is handed to the saver stop request; when Close runs again _currentCompetition
			// is empty, so the window actually closes.
			if (!string.IsNullOrWhiteSpace(_currentCompetition))
			{
				_currentCompetition = string.Empty;
				_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				e.Cancel = true;
				_eventAggregator.GetEvent<BackgroundSaverStopRequestEvent>().Publish(Close);
			}
		}

		private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			PublishSelectedTabPageEvent();
		}

		/// <summary>
		/// Only the four main tabs publish ActiveTabChangedEvent; selecting MobileTab or the
		/// online-service tab publishes nothing.
		/// </summary>
		private void PublishSelectedTabPageEvent()
		{
			if (ResultsTab.IsSelected) _eventAggregator.GetEvent<ActiveTabChangedEvent>().Publish(ActiveTab.Result);
			if (StartTab.IsSelected) _eventAggregator.GetEvent<ActiveTabChangedEvent>().Publish(ActiveTab.Start);
			if (CourseTab.IsSelected) _eventAggregator.GetEvent<ActiveTabChangedEvent>().Publish(ActiveTab.Course);
			if (PersonRegisterTab.IsSelected) _eventAggregator.GetEvent<ActiveTabChangedEvent>().Publish(ActiveTab.PersonRegister);
		}

		private void RibbonWindow_Closed(object sender, EventArgs e)
		{
			_logger.Info("--- PROGRAM CLOSED ---");
		}
	}
}
