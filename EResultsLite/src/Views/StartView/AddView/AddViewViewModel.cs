/*
 * Drives the panel that adds or updates one competitor at a time. It keeps an editable AddPerson
 * and a SelectedCourse, filled from three throttled text-box searches, from card-read events or
 * from picks in the search popups. The add command validates the form, then either adds a new
 * competitor to the chosen course or updates, and where needed moves, an existing registration.
 * Name and card searches query both the person register and registrations from the person service,
 * listing the registrations first. The _stopNextNameSearch and _stopNextCardSearch flags skip one
 * search after code fills the form, and event subscriptions reload courses and switch editing on
 * or off. InitCardSearch must run before a card read that ends in several matches, because that
 * path writes to the stored card box.
 */
using EResults.CardDataManagement.Model;
using EResults.UtilityClasses;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Properties;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Course = EResultsLite.DTO.Course;

namespace EResultsLite.Views.StartView.AddView
{
    public class AddViewViewModel : BindableBase
    {
        private readonly IPersonRegisterService _personRegisterService;
        private readonly IPersonService _personService;
        private readonly ICoursesService _coursesService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IQueryDialogService _queryDialogService;
        private readonly INotifierService _notifierService;
        private readonly IWorkplaceService _workplaceService;
        private readonly ISuunnistajanPalveluService _spService;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;

        /// <summary>
        /// The view's text boxes are kept so that OnCardRead can write a card number into the card
        /// box, which starts a card search through its TextChanged pipeline.
        /// </summary>
        private TextBox _searchTextBox;
        private TextBox _nameTextBox;
        private TextBox _cardTextBox;
        /// <summary>
        /// Set to true just before code replaces AddPerson, so the next name or card search returns
        /// an empty result instead of listing the person just chosen; the search that sees the flag
        /// clears it.
        /// </summary>
        private bool _stopNextNameSearch;
        private bool _stopNextCardSearch;

        private bool _startTabActive = false;
        private Course _selectedCourse;
        private bool _anyItems;
        private bool _anyNameItems;
        private bool _anyCardItems;
        private Person _currentPerson;
        private Person _currentPersonInByNamePopup;
        private Person _currentPersonInByCardPopup;
        private Person _addPerson;
        private bool _hasErrors;
        private string _errors;
        private bool _isBusy;
        /// <summary>
        /// Holds the AllowEdit value from before the person register reported busy, so it can be
        /// put back when the busy state ends.
        /// </summary>
        private bool _currentAllowEditStatus;
        private bool _allowEdit = false;
        private bool _searching;
        /// <summary>
        /// When true, a card read first looks for matching registrations through the person service
        /// before it queries the person register.
        /// </summary>
        private bool _suunnistajanPalveluInUse;

        public DelegateCommand AddPersonCommand { get; }
        public DelegateCommand ClearPersonDataCommand { get; }

        public ObservableCollection<Person> FoundPersons { get; }
        public ObservableCollection<Person> FoundPersonsByName { get; }
        public ObservableCollection<Person> FoundPersonsByCard { get; }

        public ObservableCollection<Course> Courses { get; }
        /// <summary>
        /// Maps each competitor type to its display label; Unknown maps to an empty label so the form
        /// can show no type.
        /// </summary>
        public Dictionary<Competitor.Type, string> PersonTypes { get; }

        public Course SelectedCourse
        {
            get => _selectedCourse;
            set => SetProperty(ref _selectedCourse, value);
        }

        public bool AnyItems
        {
            get => _anyItems;
            set => SetProperty(ref _anyItems, value);
        }

        public bool AnyNameItems
        {
            get => _anyNameItems;
            set => SetProperty(ref _anyNameItems, value);
        }

        public bool AnyCardItems
        {
            get => _anyCardItems;
            set => SetProperty(ref _anyCardItems, value);
        }

        public Person CurrentPerson
        {
            get => _currentPerson;
            set => SetProperty(ref _currentPerson, value);
        }

        public Person CurrentPersonInByNamePopup
        {
            get => _currentPersonInByNamePopup;
            set => SetProperty(ref _currentPersonInByNamePopup, value);
        }

        public Person CurrentPersonInByCardPopup
        {
            get => _currentPersonInByCardPopup;
            set => SetProperty(ref _currentPersonInByCardPopup, value);
        }

        public Person AddPerson
        {
            get => _addPerson;
            set => SetProperty(ref _addPerson, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                SetProperty(ref _hasErrors, value);
            }
        }

        public string Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool AllowEdit
        {
            get => _allowEdit;
            set => SetProperty(ref _allowEdit, value);
        }

        public bool Searching
        {
            get => _searching;
            set => SetProperty(ref _searching, value);
        }

        /// <summary>
        /// Built once in the constructor from the start-time text and the current time pattern, so
        /// it does not follow later pattern changes.
        /// </summary>
        public string StartTimeLabel { get; }

        /// <summary>
        /// Subscribes to competition, course, card-read, register and entry-service events; every
        /// handler runs on the UI thread except the tab-change handler.
        /// </summary>
        public AddViewViewModel(
            IPersonRegisterService personRegisterService,
            IPersonService personService,
            ICoursesService coursesService,
            IEventAggregator eventAggregator,
            IQueryDialogService queryDialogService,
            INotifierService notifierService,
            IWorkplaceService workplaceService,
            ISuunnistajanPalveluService spService,
            ISettingsService settingsService,
            ILogger logger)
        {
            _personRegisterService = personRegisterService;
            _personService = personService;
            _coursesService = coursesService;
            _eventAggregator = eventAggregator;
            _queryDialogService = queryDialogService;
            _notifierService = notifierService;
            _workplaceService = workplaceService;
            _spService = spService;
            _settingsService = settingsService;
            _logger = logger;

            FoundPersons = new ObservableCollection<Person>();
            FoundPersonsByName = new ObservableCollection<Person>();
            FoundPersonsByCard = new ObservableCollection<Person>();
            Courses = new ObservableCollection<Course>();

            AddPersonCommand = new DelegateCommand(OnAddButtonPress);
            ClearPersonDataCommand = new DelegateCommand(OnClearButtonPress);

            AddPerson = new Person();
            PersonTypes = GetPersonTypes();
            StartTimeLabel = $"{Resources.StartTime} ({TimeHelper.GetCurrentTimePattern("")}):";

            _eventAggregator.GetEvent<CompetitionLoadedEvent>()
                .Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CompetitionClosedEvent>()
                .Subscribe(OnCompetitionClosed, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CoursesModifiedEvent>()
                .Subscribe(OnCoursesModified, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CompetitorsImportedEvent>()
                .Subscribe(OnCompetitorsImported, ThreadOption.UIThread);

            // Runs on a background thread, which is acceptable because the handler only writes a
            // bool field.
            _eventAggregator.GetEvent<ActiveTabChangedEvent>()
                .Subscribe(OnTabChanged, ThreadOption.BackgroundThread);

            _eventAggregator.GetEvent<CardReadStartEvent>()
                .Subscribe(OnCardRead, ThreadOption.UIThread);

            _eventAggregator.GetEvent<PersonRegisterBusyEvent>()
                .Subscribe(OnPersonRegisterBusy, ThreadOption.UIThread);

            _eventAggregator.GetEvent<NewCourseWasCreated>()
                .Subscribe(OnNewCourseCreated, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>()
                .Subscribe(OnCompetitionAttachedToSuunnistajanPalvelu, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>()
                .Subscribe(OnCompetitionDetachedFromSuunnistajanPalvelu, ThreadOption.UIThread);

            _eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>()
                .Subscribe(OnSuunnistajanPalveluActivated, ThreadOption.UIThread);
        }

        private async void OnSuunnistajanPalveluActivated(string obj)
        {
            await UpdateSuunnistajanPalveluStatus();
        }

        private void OnCompetitionDetachedFromSuunnistajanPalvelu(string obj)
        {
            _suunnistajanPalveluInUse = false;
        }

        private void OnCompetitionAttachedToSuunnistajanPalvelu(string obj)
        {
            _suunnistajanPalveluInUse = true;
        }

        /// <summary>
        /// Only ever sets the flag to true: it needs competition data with a non-empty Id and a
        /// positive IsActivated answer. Setting it back to false is left to the detach and close
        /// handlers.
        /// </summary>
        private async Task UpdateSuunnistajanPalveluStatus()
        {
            var competition = _workplaceService.GetCompetitionData();
            bool isAttachedCompetition = competition != null && string.IsNullOrEmpty(competition.Id) == false;
            if (isAttachedCompetition)
            {
                isAttachedCompetition = await _spService.IsActivated();
            }

            if (isAttachedCompetition)
            {
                _suunnistajanPalveluInUse = true;
            }
        }

        /// <summary>
        /// A busy notification saves the current AllowEdit value and locks the form; the matching
        /// not-busy notification restores the saved value.
        /// </summary>
        private void OnPersonRegisterBusy(bool busy)
        {
            if (busy)
            {
                _currentAllowEditStatus = AllowEdit;
                AllowEdit = false;
            }
            else
            {
                AllowEdit = _currentAllowEditStatus;
            }
        }

        private void OnTabChanged(ActiveTab tab)
        {
            _startTabActive = tab == ActiveTab.Start;
        }

        /// <summary>
        /// Fills the form from a read card. When the entry service is in use, exactly one matching
        /// registration is loaded directly. Several matches go to the card box, and none falls
        /// through to the register lookup. Any exception, including one from the Single calls, is
        /// logged and reported here.
        /// </summary>
        private async void OnCardRead(CardData data)
        {
            try
            {
                if (_suunnistajanPalveluInUse)
                {
                    var foundRegistered = _personService.FindRegistered(data.CardNo);
                    var count = foundRegistered.Count();

                    if (count == 1)
                    {
                        var registree = foundRegistered.Single();
                        if (string.IsNullOrWhiteSpace(registree.Course))
                        {
                            // A registration without a course is placed on the single non-editable
                            // course, which LoadCourses renames to the unknown-course label;
                            // Single throws unless exactly one such course exists.
                            SelectedCourse = Courses.Single(c => !c.Editable);
                        }
                        else
                        {
                            SelectedCourse = Courses.Single(c => c.Name == registree.Course);
                        }

                        // Both flags are set before AddPerson changes, so the searches that follow
                        // the new name and card return nothing.
                        _stopNextNameSearch = true;
                        _stopNextCardSearch = true;
                        AddPerson = foundRegistered.Single();
                        return;
                    }
                    else if (count > 1)
                    {
                        // Writing the number into the card box starts the throttled card search,
                        // so the card popup lists every match to pick from.
                        _cardTextBox.Text = data.CardNo.ToString();
                        return;
                    }
                }

                var result = await _personRegisterService.FindAsync(data.CardNo);
                var foundCount = result.FoundPersons.Count();

                // No register entry: the form is reset to a new person that carries only the read
                // card number.
                if (foundCount <= 0)
                {
                    AddPerson = new Person { Card = data.CardNo };
                }
                else if (foundCount == 1)
                {
                    var foundPerson = result.FoundPersons.Single();
                    _stopNextNameSearch = true;
                    _stopNextCardSearch = true;
                    // Only card, name, club, loan-card flag and type are copied from the register
                    // entry; the selected course stays as it was.
                    AddPerson = new Person
                    {
                        Card = data.CardNo,
                        Name = foundPerson.Name,
                        Club = foundPerson.Club,
                        LoanCard = foundPerson.LoanCard,
                        Type = foundPerson.Type
                    };
                }
                else
                {
                    _cardTextBox.Text = data.CardNo.ToString();
                }
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Resets the form and the error flag; the Errors text is left as it was.
        /// </summary>
        private void OnClearButtonPress()
        {
            AddPerson = new Person();
            HasErrors = false;
        }

        /// <summary>
        /// Called by the view to hide the card-search popup without picking a person.
        /// </summary>
        public void CloseByCardList()
        {
            AnyCardItems = false;
        }

        public void CloseByNameList()
        {
            AnyNameItems = false;
        }

        /// <summary>
        /// Bound to AddPersonCommand. Validate returns error text, and an empty or whitespace
        /// result means the form is valid. An empty RegistrationTime marks a new competitor; any
        /// other value marks an existing registration, which is updated.
        /// </summary>
        public async void OnAddButtonPress()
        {
            try
            {
                HasErrors = false;
                Errors = _personService.Validate(AddPerson, false);

                if (string.IsNullOrWhiteSpace(Errors))
                {
                    IsBusy = true;
                    AllowEdit = false;
                    // Two separate DateTime.Now reads: PersonAddTime keeps only the time of day,
                    // while SetAsStarted keeps the full timestamp.
                    AddPerson.PersonAddTime = DateTime.Now.TimeOfDay;
                    AddPerson.SetAsStarted = DateTime.Now;
                    
                    if (string.IsNullOrWhiteSpace(AddPerson.RegistrationTime))
                    {
                        // When AddPersonToCourseAsync returns false, nothing more happens and the
                        // form keeps its data for another try.
                        if (await _personService.AddPersonToCourseAsync(AddPerson, SelectedCourse))
                        {
                            await AddPersonToRegister(AddPerson);
                            // The course name is written after the add and register steps but
                            // before publishing, so PersonAddedEvent subscribers see the chosen
                            // course.
                            AddPerson.Course = SelectedCourse.Name;
                            _eventAggregator.GetEvent<PersonAddedEvent>().Publish(AddPerson);
                            AddPerson = new Person();
                        }
                    }
                    else
                    {
                        // Move rules, for example: a registration with no course moves only when
                        // the selected course is editable, and stays put on the unknown course. A
                        // registration on course A moves when B is selected or the non-editable
                        // course is selected, and stays when A is selected.
                        if (string.IsNullOrWhiteSpace(AddPerson.Course))
                        {
                            if (SelectedCourse.Editable)
                            {
                                _personService.MovePersonToCourse(AddPerson, SelectedCourse);
                            }
                        }
                        else
                        {
                            if (!SelectedCourse.Editable || AddPerson.Course != SelectedCourse.Name)
                            {
                                _personService.MovePersonToCourse(AddPerson, SelectedCourse);
                            }
                        }
                        _personService.UpdatePerson(AddPerson);
                        await AddPersonToRegister(AddPerson);
                        AddPerson.Course = SelectedCourse.Name;
                        _eventAggregator.GetEvent<PersonUpdatedEvent>().Publish(AddPerson);
                        AddPerson = new Person();
                    }
                    // The busy and edit flags are reset here and, after an error, in the catch; an
                    // invalid form leaves them untouched because they were never changed.
                    IsBusy = false;
                    AllowEdit = true;
                }
                else
                {
                    HasErrors = true;
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                AllowEdit = true;
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Offers the person to the register when no matching entry exists. Loan-card and no-time
        /// entries are matched on name, club and type only; all others must also match the card
        /// number.
        /// </summary>
        private async Task AddPersonToRegister(Person person)
        {
            bool exists;
            if (person.LoanCard || person.NoTime)
            {
                exists = await _personRegisterService.Exists(person.Name, person.Club, person.Type);
            }
            else
            {
                exists = await _personRegisterService.Exists(person.Card, person.Name, person.Club, person.Type);
            }

            if (!exists)
            {
                // The card is saved as 0 for no-time entries, and for loan cards unless the
                // settings allow saving loan cards. Example: a loan card 12345 with that setting
                // off is saved with card 0.
                var saveCardNo = person.Card;
                if (person.NoTime)
                {
                    saveCardNo = 0;
                }

                var saveLoanCardsToRegister = _settingsService.GetSaveLoanCardsToRegister();
                if (person.LoanCard && !saveLoanCardsToRegister)
                {
                    saveCardNo = 0;
                }

                // With automatic saving on, the person is saved at once and no dialog is shown.
                if (_settingsService.GetSaveAutomaticallyToRegister())
                {
                    await _personRegisterService.AddPersonAsync(person, saveCardNo);
                    return;
                }

                var sb = new StringBuilder();
                sb.AppendLine(Resources.ConfirmAddPersonToRegister);
                sb.AppendLine();
                sb.AppendLine(Resources.AddToRegisterGdprText);

                // Otherwise the save is passed as the yes callback of a yes/no dialog, so
                // it runs from the dialog rather than being awaited here.
                _queryDialogService.YesNoConfirm(sb.ToString(),
                    yesCallback: async () => { await _personRegisterService.AddPersonAsync(person, saveCardNo); });
            }
        }

        /// <summary>
        /// Throttle waits 400 ms after the last keystroke. ObserveOnDispatcher lets the box text be
        /// read on the UI thread. Switch drops the previous search when new text arrives, which
        /// cancels the token given to FromAsync. The results return to the dispatcher because
        /// ShowResults changes bound collections.
        /// </summary>
        public void Init(TextBox searchBox)
        {
            _searchTextBox = searchBox;

            Observable.FromEventPattern(searchBox, "TextChanged")
                .Throttle(TimeSpan.FromMilliseconds(400))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Select(x =>
                    Observable.FromAsync(async token => await DoSearchAsync(searchBox.Text, token))
                )
                .Switch()
                .ObserveOnDispatcher()
                .Subscribe(ShowResults);
        }

        /// <summary>
        /// Same pipeline as Init, wired to the name box, with DoNameSearchAsync and
        /// ShowNameSearchResults.
        /// </summary>
        public void InitNameSearch(TextBox nameBox)
        {
            _nameTextBox = nameBox;

            Observable.FromEventPattern(nameBox, "TextChanged")
                .Throttle(TimeSpan.FromMilliseconds(400))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Select(x =>
                    Observable.FromAsync(async token => await DoNameSearchAsync(nameBox.Text, token))
                )
                .Switch()
                .ObserveOnDispatcher()
                .Subscribe(ShowNameSearchResults);
        }

        /// <summary>
        /// Same pipeline as Init, wired to the card box; OnCardRead relies on the stored
        /// _cardTextBox set here.
        /// </summary>
        public void InitCardSearch(TextBox cardBox)
        {
            _cardTextBox = cardBox;

            Observable.FromEventPattern(cardBox, "TextChanged")
                .Throttle(TimeSpan.FromMilliseconds(400))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Select(x =>
                    Observable.FromAsync(async token => await DoCardSearchAsync(cardBox.Text, token))
                )
                .Switch()
                .ObserveOnDispatcher()
                .Subscribe(ShowCardSearchResults);
        }

        /// <summary>
        /// Copies the highlighted result through the Person copy constructor and always resets the
        /// course to the first course in the list.
        /// </summary>
        public void SelectCurrentPerson()
        {
            if (CurrentPerson != null)
            {
                AddPerson = new Person(CurrentPerson);
                SelectedCourse = Courses.First();
            }
        }

        /// <summary>
        /// A card already in the form is kept when it is positive. For example, read card 12345,
        /// then pick a person whose card is 999, and the form keeps 12345. The person's own course
        /// is selected by exact name, or the first course when it has none.
        /// </summary>
        public void SelectCurrentPersonFromByNamePopup()
        {
            if (CurrentPersonInByNamePopup != null)
            {
                _stopNextNameSearch = true;
                _stopNextCardSearch = true;
                var card = AddPerson.Card;

                AddPerson = new Person(CurrentPersonInByNamePopup);
                if (card > 0)
                {
                    AddPerson.Card = card;
                }
                
                if (string.IsNullOrWhiteSpace(AddPerson.Course))
                {
                    SelectedCourse = Courses.First();
                }
                else
                {
                    SelectedCourse = Courses.Single(c => c.Name == AddPerson.Course);
                }

                AnyNameItems = false;
            }
        }

        /// <summary>
        /// Works like the name-popup pick, except that the picked person's card replaces any card
        /// already in the form.
        /// </summary>
        public void SelectCurrentPersonFromByCardPopup()
        {
            if (CurrentPersonInByCardPopup != null)
            {
                _stopNextCardSearch = true;
                _stopNextNameSearch = true;
                AddPerson = new Person(CurrentPersonInByCardPopup);
                if (string.IsNullOrWhiteSpace(AddPerson.Course))
                {
                    SelectedCourse = Courses.First();
                }
                else
                {
                    SelectedCourse = Courses.Single(c => c.Name == AddPerson.Course);
                }

                AnyCardItems = false;
            }
        }

        /// <summary>
        /// Text that int.TryParse accepts, such as "123" or "-5", is looked up as a card number
        /// without the cancellation token. Any other text runs a name search. Searching is set here
        /// and cleared in ShowResults.
        /// </summary>
        private async Task<PersonRegisterSearchResult> DoSearchAsync(string searchString, CancellationToken token)
        {
            Searching = true;

            if (int.TryParse(searchString, out int cardNo))
            {
                return await _personRegisterService.FindAsync(cardNo);
            }

            return await _personRegisterService.SearchPeopleAsync(searchString, token);
        }

        /// <summary>
        /// The register search and the registration lookup run at the same time, the second on the
        /// thread pool, and both are awaited. The token reaches only the register search.
        /// </summary>
        private async Task<PersonRegisterSearchResult> DoNameSearchAsync(string searchString, CancellationToken token)
        {
            if (_stopNextNameSearch)
            {
                _stopNextNameSearch = false;
                return new PersonRegisterSearchResult();
            }

            var register = _personRegisterService.SearchPeopleAsync(searchString, token);
            var suunnistajanPalveluSearch = Task.Run(() => _personService.FindRegistered(searchString));

            var registerResults = await register;
            var spResults = await suunnistajanPalveluSearch;

            // TotalCount adds both counts, and FoundPersons lists registrations first. Concat is
            // lazy, so it is enumerated only when ShowNameSearchResults iterates it on the
            // dispatcher.
            return new PersonRegisterSearchResult()
            {
                TotalCount = registerResults.TotalCount + spResults.Count(),
                FoundPersons = spResults.Concat(registerResults.FoundPersons)
            };
        }

        /// <summary>
        /// An empty box also clears the skip flag. Text that is not a number, or the number 0,
        /// gives an empty result without querying anything.
        /// </summary>
        private async Task<PersonRegisterSearchResult> DoCardSearchAsync(string searchString, CancellationToken token)
        {
            if (_stopNextCardSearch || string.IsNullOrWhiteSpace(searchString))
            {
                _stopNextCardSearch = false;
                return new PersonRegisterSearchResult();
            }

            if (!int.TryParse(searchString, out var cardNumber) || cardNumber == 0)
            {
                return new PersonRegisterSearchResult();
            }

            var register = _personRegisterService.FindAsync(cardNumber);
            var suunnistajanPalveluSearch = Task.Run(() => _personService.FindRegistered(cardNumber));

            var registerResults = await register;
            var spResults = await suunnistajanPalveluSearch;

            
            // Merged the same way as the name search, with registrations first and TotalCount
            // summing both sources.
            return new PersonRegisterSearchResult()
            {
                TotalCount = registerResults.TotalCount + spResults.Count(),
                FoundPersons = spResults.Concat(registerResults.FoundPersons)
            };
        }

        /// <summary>
        /// Replaces the list contents instead of replacing the collection, so bindings keep the
        /// same instance; AnyItems reports whether anything was found.
        /// </summary>
        private void ShowResults(PersonRegisterSearchResult result)
        {
            FoundPersons.Clear();

            foreach (var person in result.FoundPersons)
            {
                FoundPersons.Add(person);
            }

            AnyItems = FoundPersons.Any();
            Searching = false;
        }

        /// <summary>
        /// Refills the name-popup list; AnyNameItems becomes false when the result is empty.
        /// </summary>
        private void ShowNameSearchResults(PersonRegisterSearchResult result)
        {
            FoundPersonsByName.Clear();

            foreach (var person in result.FoundPersons)
            {
                FoundPersonsByName.Add(person);
            }

            AnyNameItems = FoundPersonsByName.Any();
        }

        /// <summary>
        /// Refills the card-popup list; AnyCardItems becomes false when the result is empty.
        /// </summary>
        private void ShowCardSearchResults(PersonRegisterSearchResult result)
        {
            FoundPersonsByCard.Clear();

            foreach (var person in result.FoundPersons)
            {
                FoundPersonsByCard.Add(person);
            }

            AnyCardItems = FoundPersonsByCard.Any();
        }

        /// <summary>
        /// Rebuilds the course list by Order, renames non-editable courses and selects the first.
        /// With no courses, First throws, and the error is logged and reported here.
        /// </summary>
        private void LoadCourses()
        {
            try
            {
                Courses.Clear();
                _coursesService.GetCourses()
                    .OrderBy(c => c.Order)
                    .Select(UpdateCourseName)
                    .ToList()
                    .ForEach(Courses.Add);

                SelectedCourse = Courses.First();
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Changes the Course object in place, so the renamed label is also seen by any other
        /// holder of the same objects.
        /// </summary>
        private static Course UpdateCourseName(Course course)
        {
            if (!course.Editable)
            {
                course.Name = Resources.UnknownCourseName;
            }

            return course;
        }

        /// <summary>
        /// Loads courses, resets the form and enables editing, then checks whether the entry
        /// service applies to this competition.
        /// </summary>
        private async void OnCompetitionLoaded(string noData)
        {
            LoadCourses();
            AddPerson = new Person();
            SelectedCourse = Courses.First();
            AllowEdit = true;

            await UpdateSuunnistajanPalveluStatus();
        }

        /// <summary>
        /// Clears courses, form, search state and entry-service flag, and disables editing until
        /// the next competition loads.
        /// </summary>
        private void OnCompetitionClosed(string noData)
        {
            AllowEdit = false;
            Courses.Clear();
            AddPerson = new Person();
            SelectedCourse = null;
            AnyItems = false;
            AnyNameItems = false;
            CurrentPerson = null;
            CurrentPersonInByNamePopup = null;
            HasErrors = false;
            IsBusy = false;
            Errors = string.Empty;
            Searching = false;
            _suunnistajanPalveluInUse = false;
        }

        /// <summary>
        /// Course creation, course edits and competitor imports all reload the list, which also
        /// resets SelectedCourse to the first course.
        /// </summary>
        private void OnNewCourseCreated(string na)
        {
            LoadCourses();
        }

        private void OnCoursesModified(string noData)
        {
            LoadCourses();
        }

        private void OnCompetitorsImported(string na)
        {
            LoadCourses();
        }

        /// <summary>
        /// Builds a new dictionary on each call; the constructor calls it once for PersonTypes.
        /// </summary>
        private static Dictionary<Competitor.Type, string> GetPersonTypes()
        {
            return new Dictionary<Competitor.Type, string>
            {
                { Competitor.Type.Unknown, "" },
                { Competitor.Type.Man, Resources.CompetitorTypeMan },
                { Competitor.Type.Woman, Resources.CompetitorTypeWoman },
                { Competitor.Type.Boy, Resources.CompetitorTypeBoy },
                { Competitor.Type.Girl, Resources.CompetitorTypeGirl },
            };
        }
    }
}
