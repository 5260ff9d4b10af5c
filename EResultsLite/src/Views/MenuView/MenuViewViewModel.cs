/*
 * Acts as the view model behind the main menu: it turns menu commands into competition create,
 * open and save-as flows, result writing, imports and exports, card-reader and print-trigger
 * settings, and the activation and result sending for the Suunnistajan Palvelu and Rastilippu
 * services. Most work is handed to injected services or published as Prism events whose
 * subscribers show dialogs and call back into this class. The _allowEvents flag is shared by
 * several setters: it is false until a competition finishes loading and false again after one
 * closes, so loading the stored values into the bindable properties does not write them straight
 * back. AllowEdit is turned off while long operations run and turned back on when they end.
 */
using EResults.CardDataManagement.DataParser;
using EResults.UtilityClasses;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Properties;
using EResultsLite.Rastilippu;
using EResultsLite.Services;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.ProgressDialog;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PluginInterfaces = EResultsLite.PluginInterfaces;

namespace EResultsLite.Views.MenuView
{
    /// <summary>
    /// Editing stays disabled until OnCompetitionLoaded finishes, because AllowEdit starts false
    /// and only that handler sets it to true.
    /// </summary>
    public class MenuViewViewModel : BindableBase
	{
		private readonly IWorkplaceService _workplaceService;
		private readonly IEventAggregator _eventAggregator;
		private readonly INotifierService _notifierService;
		private readonly IRecentFileService _recentFileService;
		private readonly ICardReaderSettingsService _cardReaderSettingsService;
		private readonly ICardReaderService _cardReaderService;
		private readonly IResultsPrinterService _resultsPrinterService;
		private readonly IResultsWriterService _resultsWriterService;
		private readonly IResultsSettingsService _resultsSettingsService;
		private readonly ISettingsService _settingsService;
		private readonly IImportService _importService;
		private readonly IExportService _exportService;
		private readonly IFileService _fileService;
		private readonly ISuunnistajanPalveluService _spService;
		private readonly IQueryDialogService _queryDialogService;
		private readonly ILogger _logger;
		/// <summary>
		/// True only between a completed OnCompetitionLoaded and the next OnCompetitionClosed.
		/// Setters that persist settings check it so that programmatic assignments during loading
		/// are not saved again.
		/// </summary>
		private bool _allowEvents;
		/// <summary>
		/// Holds the path of the open competition file. The open and save-as flows compare against
		/// it case-insensitively, and OnSaveCompetitionAs uses it as the copy source.
		/// </summary>
		private string _currentCompetition;
		private PluginInterfaces.IResultsPrinter _selectedResultsPrinter;
		private ComPort _selectedComPort;
		private CardReaderTypeUi _cardReaderType;
		private Language _selectedLanguage;
		/// <summary>
		/// Holds the AllowEdit value saved when the person register reports busy, so it can be
		/// restored when the register reports idle.
		/// </summary>
		private bool _currentAllowEditStatus;
		private bool _allowEdit;
		private bool _punches;
		private bool _results;
		private bool _manual;
		private bool _automaticTabSelection;
		private bool _saveAutomaticallyToRegister;
		private bool _saveLoanCardsToRegister;
		private string _spStatusText;
		private bool _canSendResultsToRastilippu;
		private bool _rastilippuActivated;
		private bool _sendRastilippuResultsAutomatically;

		public ObservableCollection<RecentFile> RecentFiles { get; set; }
		public ObservableCollection<ComPort> ComPorts { get; set; }
		public ResultWriteSettings ResultSettings { get; }
		public ObservableCollection<PluginInterfaces.IResultsPrinter> ResultsPrinters { get; set; }
		public PluginInterfaces.IResultsPrinter SelectedResultsPrinter
		{
			get => _selectedResultsPrinter;
			set
			{
				SetProperty(ref _selectedResultsPrinter, value);
				// The service is told about every assignment, including one that repeats the
				// current printer.
				_resultsPrinterService.SelectPrinter(value);
			}
		}

		public ComPort SelectedComPort
		{
			get => _selectedComPort;
			set
			{
				// The port is saved only when it changes from one non-null port to a different one
				// and events are allowed. The first assignment after loading therefore never
				// writes, because either the old value is null or _allowEvents is still false.
				if (value != null
					&& _selectedComPort != null
					&& value.Port != _selectedComPort.Port
					&& _allowEvents)
				{
					_cardReaderSettingsService.SetComPort(value);
				}

				SetProperty(ref _selectedComPort, value);
			}
		}

		public CardReaderTypeUi CardReaderType
		{
			get => _cardReaderType;
			set
			{
				// The comparison runs before SetProperty, so it sees the old value. Assigning the
				// same type again saves nothing.
				if (value != _cardReaderType
					&& _allowEvents)
				{
					_cardReaderSettingsService.SetCardReaderType(value);
				}

				SetProperty(ref _cardReaderType, value);
			}
		}

		public Language SelectedLanguage
		{
			get => _selectedLanguage;
			set
			{
				SetProperty(ref _selectedLanguage, value);
				// UpdateLanguage runs on every assignment, including the one in the constructor.
				// It returns early when the code matches the stored language, so that startup
				// assignment neither saves anything nor shows a message.
				UpdateLanguage();
			}
		}

		public bool AllowEdit
		{
			get => _allowEdit;
			set => SetProperty(ref _allowEdit, value);
		}

		public bool Punches
		{
			get => _punches;
			set
			{
				// The three print-trigger flags share UpdatePunchesSetting, which rebuilds the
				// stored trigger from all three current values. When a UI change toggles more than
				// one flag, the last call wins.
				SetProperty(ref _punches, value);

				if (_allowEvents)
				{
					UpdatePunchesSetting();
				}
			}
		}

		public bool Results
		{
			get => _results;
			set
			{
				SetProperty(ref _results, value);

				if (_allowEvents)
				{
					UpdatePunchesSetting();
				}
			}
		}

		public bool Manual
		{
			get => _manual;
			set
			{
				SetProperty(ref _manual, value);

				if (_allowEvents)
				{
					UpdatePunchesSetting();
				}
			}
		}

		/// <summary>
		/// Each Code is parsed as a CultureInfo name in UpdateLanguage. The stored application
		/// language must match exactly one Code, or the Single call in the constructor throws.
		/// </summary>
		public List<Language> Languages { get; } = new List<Language>
		{
			new Language { Name = "Suomi", Code = "fi-FI" },
			new Language { Name = "English", Code = "en-US" },
			new Language { Name = "Svensk", Code = "sv-SE" },
			new Language { Name = "Danske", Code = "da-DK" },
			new Language { Name = "Français", Code = "fr-FR" },
		};
		public bool ShowSimulator { get; }

		public bool AutomaticTabSelection
		{
			get => _automaticTabSelection;
			set
			{
				// The constructor assigns this property while _allowEvents is false, so the value
				// it reads from settings is not saved back.
				SetProperty(ref _automaticTabSelection, value);
				if (_allowEvents)
				{
					_settingsService.SaveAutomaticTabSelection(value);
				}
			}
		}

		public bool SaveAutomaticallyToRegister
		{
			get => _saveAutomaticallyToRegister;
			set
			{
				SetProperty(ref _saveAutomaticallyToRegister, value);
				// Unlike the print-trigger setters, this saves regardless of _allowEvents. Every
				// assignment of true also shows the register information text.
				_settingsService.SaveAutomaticallyToRegister(_saveAutomaticallyToRegister);
				if(_saveAutomaticallyToRegister)
                {
					_queryDialogService.Info(Properties.Resources.AddToRegisterGdprText);
                }
			}
		}

		public bool SaveLoanCardsToRegister
        {
			get => _saveLoanCardsToRegister;
			set
            {
				SetProperty(ref _saveLoanCardsToRegister, value);
				_settingsService.SaveLoanCardsToRegister(_saveLoanCardsToRegister);
			}
		}

		public string SPStatusText
        {
			get => _spStatusText;
			set => SetProperty(ref _spStatusText, value);
		}

		public bool CanSendResultsToRastilippu
        {
			get => _canSendResultsToRastilippu;
			set => SetProperty(ref _canSendResultsToRastilippu, value);
		}

		public bool RastilippuActivated
        {
			get => _rastilippuActivated;
			set => SetProperty(ref _rastilippuActivated, value);
		}

		public bool SendRastilippuResultsAutomatically
		{
			get => _sendRastilippuResultsAutomatically;
			set
			{
				// The value is saved on every assignment. Turning it on publishes a tip whose
				// DontShowAgainProperty names the setting a subscriber can use to suppress the tip
				// later.
				SetProperty(ref _sendRastilippuResultsAutomatically, value);
				_settingsService.SaveAutoSendRastilippuResults(value);
				if (_sendRastilippuResultsAutomatically)
                {
					_eventAggregator.GetEvent<TipDialogEvent>().Publish(
						new TipDialogEventData
						{ DontShowAgainProperty = "ShowRastilippuInfoTip",
						  TipText = "EResults Lite lähettää Rastilippupalveluun automaattisesti vain uudet tulokset. Lite ei päivitä Rastilippua tuloksien muokkauksista, joten Rastilipun tiedot saattavat poiketa EResults Liten tuloksista. Tästä syystä on tärkeää lähettää tulokset kilpailun jälkeen 'Lähetä tulokset'-painikkeella, että Rastilippuun päivittyy kilpailun lopulliset tulokset."});

				}
			}
		}

        public DelegateCommand ExitCommand { get; }
		public DelegateCommand NewCompetitionCommand { get; }
		public DelegateCommand OpenCompetitionCommand { get; }
		public DelegateCommand SaveCompetitionAsCommand { get; }
		public DelegateCommand<RecentFile> RecentFileCommand { get; }
		public DelegateCommand ShowSimulatorCommand { get; }
		public DelegateCommand CreatePressResultsCommand { get; }
		public DelegateCommand<string> CreateFinalResultsCommand { get; }
		public DelegateCommand<string> CreateSplitResultsCommand { get; }
		public DelegateCommand SelectResultFolderCommand { get; }
		public DelegateCommand ImportPersonListCommand { get; }
		public DelegateCommand ExportPersonListCommand { get; }
		public DelegateCommand ExportIofXmlCommand { get; }
		public DelegateCommand ImportIofXmlCommand { get; }
		public DelegateCommand ExportOGraphAppletCommand { get; }
		public DelegateCommand ResetCardReaderCommand { get; }
		public DelegateCommand OpenResultsFolderCommand { get; }
		public DelegateCommand ProgramInfoCommand { get; }
		public DelegateCommand TestPrintCommand { get; }
		public DelegateCommand EnterSuunnistajanPalveluKeyCommand { get; }
		public DelegateCommand SendResultsToRastilippuCommand { get; }

		public MenuViewViewModel(
			IWorkplaceService workplaceService,
			IEventAggregator eventAggregator,
			INotifierService notifierService,
			IRecentFileService recentFileService,
			ICardReaderSettingsService cardReaderSettingsService,
			ICardReaderService cardReaderService,
			IResultsPrinterService resultsPrinterService,
			IResultsWriterService resultsWriterService,
			IResultsSettingsService resultsSettingsService,
			ISettingsService settingsService,
			IImportService importService,
			IExportService exportService,
			IFileService fileService,
			ISuunnistajanPalveluService spService,
			IQueryDialogService queryDialogService,
			ILogger logger)
		{
			_workplaceService = workplaceService;
			_eventAggregator = eventAggregator;
			_notifierService = notifierService;
			_recentFileService = recentFileService;
			_cardReaderService = cardReaderService;
			_cardReaderSettingsService = cardReaderSettingsService;
			_resultsPrinterService = resultsPrinterService;
			_resultsWriterService = resultsWriterService;
			_resultsSettingsService = resultsSettingsService;
			_settingsService = settingsService;
			_importService = importService;
			_exportService = exportService;
			_fileService = fileService;
			_spService = spService;
			_queryDialogService = queryDialogService;
			_logger = logger;
			ShowSimulatorCommand = new DelegateCommand(OnShowSimulator);

			// This must be created before LoadRecentFiles, which attaches it to every recent-file
			// entry.
			RecentFileCommand = new DelegateCommand<RecentFile>(OnRecentFileSelected);

			RecentFiles = new ObservableCollection<RecentFile>();
			LoadRecentFiles();

			// Single throws if the stored code matches no entry, or more than one, in Languages.
			SelectedLanguage = Languages.Single(l => l.Code == _settingsService.GetApplicationLanguage());

			ComPorts = new ObservableCollection<ComPort>();
			ResultsPrinters = new ObservableCollection<PluginInterfaces.IResultsPrinter>();
			AutomaticTabSelection = _settingsService.GetAutomaticTabSelection();
			// Writing the backing fields skips their setters. Startup therefore neither re-saves
			// these three values nor shows the register information or the tip dialog.
			_sendRastilippuResultsAutomatically = _settingsService.AutoSendRastilippuResults();
			_saveAutomaticallyToRegister = _settingsService.GetSaveAutomaticallyToRegister();
			_saveLoanCardsToRegister = _settingsService.GetSaveLoanCardsToRegister();

			ExitCommand = new DelegateCommand(() => eventAggregator.GetEvent<CloseProgramRequestEvent>().Publish(string.Empty));
			// Each file command publishes a request carrying a callback. The subscriber supplies
			// the chosen file path by invoking that callback. A new competition also sends an
			// empty Competition as its initial data.
			NewCompetitionCommand = new DelegateCommand(() => eventAggregator.GetEvent<NewCompetitionFileRequestEvent>().Publish((new Competition(), OnNewCompetition)));
			OpenCompetitionCommand = new DelegateCommand(() => eventAggregator.GetEvent<OpenCompetitionFileRequestEvent>().Publish(OnOpenCompetition));
			SaveCompetitionAsCommand = new DelegateCommand(() => eventAggregator.GetEvent<SaveCompetitionFileAsRequestEvent>().Publish(OnSaveCompetitionAs));
			CreatePressResultsCommand = new DelegateCommand(OnCreatePressResults);
			CreateFinalResultsCommand = new DelegateCommand<string>(OnCreateFinalResults);
			CreateSplitResultsCommand = new DelegateCommand<string>(OnCreateSplitResults);
			SelectResultFolderCommand = new DelegateCommand(OnSelectResultFolder);
			ImportPersonListCommand = new DelegateCommand(OnImportPersonList);
			ExportPersonListCommand = new DelegateCommand(OnExportPersonList);
			ExportIofXmlCommand = new DelegateCommand(OnExportIofXml);
			ImportIofXmlCommand = new DelegateCommand(OnImportIofXml);
			ExportOGraphAppletCommand = new DelegateCommand(OnExportOGraphApplet);
			ResetCardReaderCommand = new DelegateCommand(OnResetCardReader);
			OpenResultsFolderCommand = new DelegateCommand(OnOpenResultsFolder);
			ProgramInfoCommand = new DelegateCommand(OnProgramInfo);
			TestPrintCommand = new DelegateCommand(OnTestPrint);
			EnterSuunnistajanPalveluKeyCommand = new DelegateCommand(OnEnterSuunnistajanPalveluKey);
			SendResultsToRastilippuCommand = new DelegateCommand(OnSendResultsToRastilippu);

			// All handlers are marshalled to the UI thread because they change bound properties
			// and ObservableCollections.
			eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
			eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
			eventAggregator.GetEvent<ModelUpdated<ResultWriteSettings>>().Subscribe(OnResultSettingsUpdated, ThreadOption.UIThread);
			eventAggregator.GetEvent<PersonRegisterBusyEvent>().Subscribe(OnPersonRegisterBusy, ThreadOption.UIThread);
			eventAggregator.GetEvent<ProgramOpenedEvent>().Subscribe(OnProgramOpened, ThreadOption.UIThread);
			eventAggregator.GetEvent<NewSPCompetitionFileRequestEvent>().Subscribe(OnNewSPCompetition, ThreadOption.UIThread);
			eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Subscribe(OnCompetitionAttachedToSuunnistajanPalvelu, ThreadOption.UIThread);
			eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Subscribe(OnCompetitionDetachedFromSuunnistajanPalvelu, ThreadOption.UIThread);
			eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(OnSuunnistajanPalveluActivated, ThreadOption.UIThread);

			ResultSettings = _resultsSettingsService.GetSettings();
			// The aggregator passed here is the one whose ModelUpdated<ResultWriteSettings> event
			// is handled by OnResultSettingsUpdated, which persists the changed setting.
			ResultSettings.ObserveChanges(eventAggregator);
			SPStatusText = string.Empty;
			RastilippuActivated = spService.IsServiceActivated();
		}

        private void OnSuunnistajanPalveluActivated(string obj)
        {
			// Also raised by this class's own OnEnterSuunnistajanPalveluKey after a key is
			// entered.
			RastilippuActivated = true;
		}

        private void OnCompetitionDetachedFromSuunnistajanPalvelu(string obj)
        {
			CanSendResultsToRastilippu = false;
		}

        private void OnCompetitionAttachedToSuunnistajanPalvelu(string obj)
        {
			CanSendResultsToRastilippu = true;
		}

        private void OnNewSPCompetition(Competition spEvent)
        {
			// Reuses the ordinary new-competition flow, but seeds it with the competition received
			// from the service instead of an empty one.
			_eventAggregator.GetEvent<NewCompetitionFileRequestEvent>().Publish((spEvent, OnNewCompetition));
        }

        private async void OnProgramOpened(string na)
        {
			await UpdateSPStatusText();
		}

        private void OnEnterSuunnistajanPalveluKey()
        {
			// Blank or whitespace input is ignored. Otherwise the key is activated, the status
			// text is refreshed, and the activated event is published, which sets
			// RastilippuActivated through OnSuunnistajanPalveluActivated.
			_queryDialogService.TextQuery(Properties.Resources.Menu_EnterFinnishOrienteeringServiceKey, async enteredText =>
			{
				if (string.IsNullOrWhiteSpace(enteredText))
				{
					return;
				}

				await _spService.Activate(enteredText);
				await UpdateSPStatusText();
				_eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Publish(string.Empty);
			});

		}

        private void OnSendResultsToRastilippu()
        {
			// Takes the current competition data and a list of the courses at this moment, and
			// hands the sender to the progress dialog as work to run.
			_eventAggregator.GetEvent<ProgressDialogWorkRequiredEvent>().Publish(new RastilippuResultsSender(_workplaceService.GetCompetitionData(), _workplaceService.GetCourses().ToList(), _logger, _settingsService));
		}

        private async Task UpdateSPStatusText()
        {
			SPStatusText = (await _spService.IsActivated()) ? Properties.Resources.FinnishOrienteeringServiceActivatedState : Properties.Resources.FinnishOrienteeringServiceNotActivatedState;
		}

		private void OnTestPrint()
		{
			_eventAggregator.GetEvent<PrintTestPrintEvent>().Publish(string.Empty);
		}

		private void OnProgramInfo()
		{
			// Builds a multi-line about text and shows it as an information notice.
			var sb = new StringBuilder();
			sb.AppendLine("EResults Lite 4.7.1.2026");
			sb.AppendLine("www.results-vendor.example");
			sb.AppendLine();
			sb.AppendLine($"{Resources.Icons}:");
			sb.AppendLine("http://icons.designer.example");
			sb.AppendLine("http://www.doublejdesign.co.uk");
			sb.AppendLine("http://www.aha-soft.com");
			sb.AppendLine("http://www.fatcow.com/free-icons");
			sb.AppendLine("http://icons8.com");
			_notifierService.Info(sb.ToString());
		}

		private void OnOpenResultsFolder()
		{
			// Process.Start on a folder path opens it through the shell, using the folder
			// currently stored in ResultSettings.
			Process.Start(ResultSettings.FilePath);
		}

		private void OnResetCardReader()
		{
			_cardReaderService.Reset();
		}

		private void OnPersonRegisterBusy(bool busy)
		{
			if (busy)
			{
				// Remembers the current edit state so the later idle notification restores it
				// instead of always re-enabling editing.
				_currentAllowEditStatus = AllowEdit;
				AllowEdit = false;
			}
			else
			{
				AllowEdit = _currentAllowEditStatus;
			}
		}

		private void OnShowSimulator()
		{
			_eventAggregator.GetEvent<ShowSimulatorWindowEvent>().Publish(string.Empty);
		}

		/// <summary>
		/// The steps run in order and _allowEvents is set only near the end. All assignments above
		/// it load stored values without saving them. If any step throws, for example because the
		/// stored port matches no listed port in ComPorts.Single, the rest is skipped, so
		/// _allowEvents stays false and settings changes are not persisted.
		/// </summary>
		private async void OnCompetitionLoaded(string na)
		{
			try
			{
				ComPorts.Clear();
				(await _cardReaderSettingsService.GetAllComPortsAsync()).ToList().ForEach(ComPorts.Add);
				SelectedComPort = ComPorts.Single(c => c.Port == _cardReaderSettingsService.GetSelectedComPort());
				CardReaderType = _cardReaderSettingsService.GetSelectedCardReaderType();

				// The service returns the same printers on every load, so those listed by an earlier
				// load are not added again; clearing the list would pass a null selection to it.
				foreach (var printer in await _resultsPrinterService.GetPrintersAsync())
				{
					if (!ResultsPrinters.Contains(printer))
					{
						ResultsPrinters.Add(printer);
					}
				}

				SelectedResultsPrinter = _resultsPrinterService.GetSelectedPrinter();
				ResolvePrintTrigger();
				AllowEdit = true;
				_allowEvents = true;

				var competitionData = _workplaceService.GetCompetitionData();
				// Sending results is enabled only when the loaded competition has a non-empty Id
				// and the service reports itself activated.
				if (competitionData != null && !string.IsNullOrEmpty(competitionData?.Id)
					&& await _spService.IsActivated())
                {
					CanSendResultsToRastilippu = true;
				}
				
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		/// <summary>
		/// Exactly one of the three flags ends up true for each known trigger. A trigger value not
		/// listed leaves the flags unchanged. Because this runs before _allowEvents is set, the
		/// assignments do not call UpdatePunchesSetting.
		/// </summary>
		private void ResolvePrintTrigger()
		{
			var printTrigger = _settingsService.GetPrintTrigger();
			switch (printTrigger)
			{
				case SettingsService.PrintTrigger.AfterResults:
					Punches = false;
					Results = true;
					Manual = false;
					break;

				case SettingsService.PrintTrigger.AtPunch:
					Punches = true;
					Results = false;
					Manual = false;
					break;

				case SettingsService.PrintTrigger.Manual:
					Punches = false;
					Results = false;
					Manual = true;
					break;
			}
		}

		private void OnCompetitionClosed(string na)
		{
			// Clearing the path means a later open of the same file is not treated as already
			// open.
			_currentCompetition = string.Empty;
			AllowEdit = false;
			_allowEvents = false;
			CanSendResultsToRastilippu = false;
		}

		private void UpdatePunchesSetting()
		{
			// Punches takes priority over Results, and Manual is the fallback. For example,
			// Punches false and Results false store Manual even if the Manual flag is also false.
			if (Punches)
			{
				_settingsService.SetPrintTrigger(SettingsService.PrintTrigger.AtPunch);
			}
			else if (Results)
			{
				_settingsService.SetPrintTrigger(SettingsService.PrintTrigger.AfterResults);
			}
			else
			{
				_settingsService.SetPrintTrigger(SettingsService.PrintTrigger.Manual);
			}
		}

		private void LoadRecentFiles()
		{
			try
			{
				RecentFiles.Clear();
				_recentFileService.GetFiles().ToList().ForEach(file =>
				{
					// Each entry gets the shared command so that the menu item for it calls
					// OnRecentFileSelected.
					file.Command = RecentFileCommand;
					RecentFiles.Add(file);
				});
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private async void OnNewCompetition(string filePath, Competition competitionData)
		{
			try
			{
				// Publishing Loaded on success, or Closed on failure or on an exception, lets
				// subscribers leave their loading state either way. Only success updates the
				// recent-file list and records the path.
				_eventAggregator.GetEvent<CompetitionLoadingEvent>().Publish(Resources.CreatingCompetition);
				if (await _workplaceService.NewCompetitionAsync(filePath, competitionData))
				{
					_eventAggregator.GetEvent<CompetitionLoadedEvent>().Publish(filePath);
					_recentFileService.NewFile(filePath);
					LoadRecentFiles();
					_currentCompetition = filePath;
				}
				else
				{
					_notifierService.Error(Resources.CompetitionCreateFailed);
					_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				}
			}
			catch (Exception ex)
			{
				_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private async void OnOpenCompetition(string filePath)
		{
			try
			{
				// Reopening the file that is already open does nothing, with paths compared
				// case-insensitively.
				if (filePath.Equals(_currentCompetition, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}

				// Closing the previous competition first resets the handlers, including setting
				// _allowEvents to false, before the new one loads.
				if (!string.IsNullOrWhiteSpace(_currentCompetition))
				{
					_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				}

				_eventAggregator.GetEvent<CompetitionLoadingEvent>().Publish(Resources.CompetitionLoading);
				if (await _workplaceService.OpenCompetitionAsync(filePath))
				{
					_eventAggregator.GetEvent<CompetitionLoadedEvent>().Publish(filePath);
					_recentFileService.FileOpened(filePath);
					LoadRecentFiles();
					_currentCompetition = filePath;
				}
				else
				{
					_notifierService.Error(Resources.CompetitionOpenFailed);
					_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				}
			}
			catch (Exception ex)
			{
				_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.CompetitionOpenFailed);
			}
		}

		private async void OnSaveCompetitionAs(string filePath)
		{
			try
			{
				if (filePath.Equals(_currentCompetition, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}

				// Overwrites any existing file at the target with the open competition, then
				// closes and reopens the copy. Work after a save-as therefore goes to the new
				// file.
				System.IO.File.Copy(_currentCompetition, filePath, true);
				_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				_eventAggregator.GetEvent<CompetitionLoadingEvent>().Publish(Resources.CompetitionLoading);
				if (await _workplaceService.OpenCompetitionAsync(filePath))
				{
					_eventAggregator.GetEvent<CompetitionLoadedEvent>().Publish(filePath);
					_recentFileService.FileOpened(filePath);
					LoadRecentFiles();
					_currentCompetition = filePath;
				}
				else
				{
					_notifierService.Error(Resources.CompetitionOpenFailed);
					_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				}
			}
			catch (Exception ex)
			{
				_eventAggregator.GetEvent<CompetitionClosedEvent>().Publish(string.Empty);
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.CompetitionOpenFailed);
			}
		}

		private void OnRecentFileSelected(RecentFile file)
		{
			OnOpenCompetition(file.FilePath);
		}

		private void UpdateLanguage()
		{
			try
			{
				var newLanguage = Languages.Single(l => l.Code == SelectedLanguage.Code);
				if (newLanguage.Code == _settingsService.GetApplicationLanguage())
				{
					return;
				}

				_settingsService.SetApplicationLanguage(newLanguage.Code);
				// The UI culture is switched only long enough to read the change-language message
				// in the newly chosen language, then restored. For example, switching from fi-FI
				// to en-US shows the message in English while the rest of the running UI keeps the
				// old culture.
				var currentCulture = Thread.CurrentThread.CurrentUICulture;
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(newLanguage.Code);
				var message = Resources.ChangeLanguageMessage;
				Thread.CurrentThread.CurrentUICulture = currentCulture;
				_notifierService.Info(message);
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private async void OnCreateSplitResults(string type)
		{
			await CreateResults(type, ResultWriteSettings.ResultType.Split);
		}

		private async void OnCreateFinalResults(string type)
		{
			await CreateResults(type, ResultWriteSettings.ResultType.Final);
		}

		private async void OnCreatePressResults()
		{
			await CreateResults(
				ResultWriteSettings.FileType.Text.ToString(),
				ResultWriteSettings.ResultType.Press);
		}

		private async Task CreateResults(string fileType, ResultWriteSettings.ResultType resultType)
		{
			
				try
				{
					
					// Editing is off while results are written. The inner catch reports a write
					// failure and still re-enables editing afterwards.
					AllowEdit = false;
					try
					{
						await _resultsWriterService.WriteAsync(CreateResultsSettings(fileType, resultType));
						_notifierService.Info(Resources.CreateResultsDone);
					}
					catch (Exception ex)
					{
						_logger.Error(MethodBase.GetCurrentMethod(), ex);
						_notifierService.Error(Resources.CreateResultsFailed);
					}
					AllowEdit = true;
				}
				catch (Exception ex)
				{
					_logger.Error(MethodBase.GetCurrentMethod(), ex);
					_notifierService.Error(Resources.UnexpectedError);
				}
			
		}

		private ResultWriteSettings CreateResultsSettings(string fileType, ResultWriteSettings.ResultType type)
		{
			// Changes the shared ResultSettings object in place and returns it. Enum.Parse needs
			// fileType to be an exact FileType member name, which is why the press results pass
			// FileType.Text.ToString().
			ResultSettings.Type = type;
			ResultSettings.File = (ResultWriteSettings.FileType)Enum.Parse(typeof(ResultWriteSettings.FileType), fileType);
			return ResultSettings;
		}

		private void OnSelectResultFolder()
		{
			try
			{
				_fileService.SelectFolderDialog(folder =>
				{
					ResultSettings.FilePath = folder;
					_resultsSettingsService.SetResultsFolder(folder);
				});
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private void OnResultSettingsUpdated(ModelUpdatedEvent updated)
		{
			try
			{
				// Only these four properties are persisted here. Changes to other ResultSettings
				// properties are ignored by this handler.
				if (updated.PropertyName == nameof(ResultSettings.CsvDelimiter))
				{
					_resultsSettingsService.SetCsvDelimiter(ResultSettings.CsvDelimiter);
				}

				if (updated.PropertyName == nameof(ResultSettings.IncludeClubInformation))
				{
					_resultsSettingsService.SetIncludeClubInformation(ResultSettings.IncludeClubInformation);
				}

				if (updated.PropertyName == nameof(ResultSettings.IncludeNoTime))
				{
					_resultsSettingsService.SetIncludeNoTime(ResultSettings.IncludeNoTime);
				}

				if (updated.PropertyName == nameof(ResultSettings.FirstNameFirst))
				{
					_resultsSettingsService.SetFirstNameFirst(ResultSettings.FirstNameFirst);
				}
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private void OnExportOGraphApplet()
		{
			DoExport(_exportService.ExportAsOGraphAppletAsync, "OGraphApplet (*.txt)|*.txt");
		}

		private void OnExportIofXml()
		{
			// Counts results across all courses. For example, three courses with 40 results each
			// give 120, which is over 100, so a started notice is shown before the export.
			var informLongRunningTask = _workplaceService.GetCourses().SelectMany(c => c.Results).Count() > 100;
			DoExport(_exportService.ExportAsIofXmlAsync, "IOF (*.xml)|*.xml", informLongRunningTask);
		}

		private void OnImportIofXml()
		{
			try
			{
				// The subscriber collects the file path and the finnishLineControl flag, then
				// invokes this callback. Because of the finally block, even the early return for
				// an empty path sets AllowEdit back to true.
				_eventAggregator.GetEvent<IofImportRequestEvent>().Publish(new IofImportRequestObject
				{
					Callback = async (filePath, finnishLineControl) =>
					{
						try
						{
							if(string.IsNullOrWhiteSpace(filePath))
							{
								return;
							}


							AllowEdit = false;
							if (await _importService.ImportCoursesAsync(filePath, finnishLineControl))
							{
								_notifierService.Info(Resources.ImportReady);
								// Signals that courses changed so that subscribers can reload
								// them.
								_eventAggregator.GetEvent<CoursesImportedEvent>().Publish(string.Empty);
							}
							else
							{
								_notifierService.Warning(Resources.ImportFailed);
							}
						}
						catch (Exception ex)
						{
							_logger.Error(MethodBase.GetCurrentMethod(), ex);
							_notifierService.Error(Resources.UnexpectedError);
						}
						finally
						{
							AllowEdit = true;
						}
					}
				});
				
			}
			catch (Exception ex)
			{
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				_notifierService.Error(Resources.UnexpectedError);
			}
		}

		private void OnExportPersonList()
		{
			DoExport(_exportService.ExportPersonListAsync, Resources.PersonImportFileFilter);
		}

		private void DoExport(Func<string, Task<bool>> exportMethod, string fileFilter, bool informLongRunningTask = false)
		{
			// The callback runs with the path chosen in the save dialog. Editing is disabled while
			// the export method runs, and its boolean result chooses between the ready notice and
			// the failed notice.
			_fileService.SaveFileDialog(fileFilter, async (filePath) =>
			{
				if (informLongRunningTask)
				{
					_notifierService.Info(Resources.ExportStarted);
				}

				AllowEdit = false;
				if(await exportMethod(filePath))
				{
					_notifierService.Info(Resources.ExportReady);
				}
				else
				{
					_notifierService.Warning(Resources.ExportFailed);
				}
				AllowEdit = true;
			});
		}

		private void OnImportPersonList()
		{
			_fileService.OpenFileDialog(Resources.PersonImportFileFilter, async filePath =>
			{
				AllowEdit = false;
				if (await _importService.ImportPersonListAsync(filePath))
				{
					_notifierService.Info(Resources.ImportReady);
					// Signals that the competitor list changed so that subscribers can reload it.
					_eventAggregator.GetEvent<CompetitorsImportedEvent>().Publish(string.Empty);
				}
				else
				{
					_notifierService.Warning(Resources.ImportFailed);
				}

				AllowEdit = true;
			});
		}

		/// <summary>
		/// A display name paired with the culture code that UpdateLanguage saves and parses.
		/// </summary>
		public class Language
		{
			public string Name { get; set; }
			public string Code { get; set; }
		}
	}
}
