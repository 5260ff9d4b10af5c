/*
 * Keeps a start-list grid for one selected course in step with the person, course and results
 * services, reacting to aggregator events on the UI thread. Course buttons with competitor counts
 * and a move-to-course menu are rebuilt from the course service. Competitors holds the persons
 * whose Course equals SelectedCourse's name. Each row is wired with ObserveChanges under the
 * identifier "GridView", so grid edits come back through ModelUpdated<Person> to OnPersonUpdated,
 * which checks start times and saves. Commands act on SelectedPerson, and a finished result
 * removes its row through NewCardResultEvent. LoadCompetitors reads SelectedCourse, which
 * LoadCourses sets, so handlers that rebuild everything call LoadCourses first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using EResults.CardDataManagement.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Properties;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using static EResultsLite.Common.Model.Result;
using Course = EResultsLite.DTO.Course;

namespace EResultsLite.Views.StartView.GridView
{
    public class GridViewViewModel : BindableBase
    {
        /// <summary>
        /// A course selector entry whose Content label is rebuilt each time Count is set. For
        /// example, course "A" with count 12 shows "A  [ 12 ]".
        /// </summary>
        public class CourseButton : BindableBase
        {
            private int _count;
            private string _content;

            public CourseButton(Course course, int count)
            {
                Course = course;
                Count = count;
            }

            public Course Course { get; }

            public int Count
            {
                get => _count;
                set
                {
                    SetProperty(ref _count, value);
                    // Course.Name is read at the moment Count is set. LoadCourses renames a
                    // non-editable course before building its button, so the label shows the
                    // unknown-course name.
                    Content = $"{Course.Name}  [ {Count} ]";
                }
            }

            public string Content
            {
                get => _content;
                set => SetProperty(ref _content, value);
            }

            public override string ToString()
            {
                return $"{Course.Name}  [ {Count} ]";
            }
        }

        private readonly IPersonService _personService;
        private readonly IPersonRegisterService _personRegisterService;
        private readonly ICoursesService _coursesService;
        private readonly IQueryDialogService _queryDialogService;
        private readonly IResultsService _resultsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotifierService _notifierService;
        private readonly IWorkplaceService _workplaceService;
        private readonly ISuunnistajanPalveluService _spService;
        private readonly ILogger _logger;

        public GridViewViewModel(IPersonService personService,
            IPersonRegisterService personRegisterService, ICoursesService coursesService,
            IQueryDialogService queryDialogService, IResultsService resultsService, IEventAggregator eventAggregator,
            INotifierService notifierService, IWorkplaceService workplaceService, ISuunnistajanPalveluService spService,
            ILogger logger)
        {
            _personService = personService;
            _personRegisterService = personRegisterService;
            _coursesService = coursesService;
            _resultsService = resultsService;
            _queryDialogService = queryDialogService;
            _eventAggregator = eventAggregator;
            _notifierService = notifierService;
            _workplaceService = workplaceService;
            _spService = spService;
            _logger = logger;

            // RESULTS
            Competitors = new ObservableCollection<Person>();

            // Create course buttons
            CourseMenus = new ObservableCollection<MenuItem>();
            Courses = new ObservableCollection<CourseButton>();

            // Every handler is marshalled to the UI thread because the handlers change
            // ObservableCollections bound to the grid and menus.
            _eventAggregator.GetEvent<PersonAddedEvent>().Subscribe(OnPersonAdded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PersonUpdatedEvent>().Subscribe(OnPersonRegisteredPersonUpdated, ThreadOption.UIThread);

            _eventAggregator.GetEvent<CoursesModifiedEvent>().Subscribe(OnCoursesModified, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitorsImportedEvent>().Subscribe(OnCompetitorsImported, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
            // The filter passes only events whose Identifier is "GridView", the same identifier
            // given to ObserveChanges for the rows loaded here.
            _eventAggregator.GetEvent<ModelUpdated<Person>>().Subscribe(OnPersonUpdated, ThreadOption.UIThread, false,
                (e) => e.Identifier == "GridView");
            _eventAggregator.GetEvent<NewCardResultEvent>().Subscribe(OnNewResult, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NewCourseWasCreated>().Subscribe(OnNewCourseCreated, ThreadOption.UIThread);

            _eventAggregator.GetEvent<RegistrationsFetchedEvent>().Subscribe(OnSPRegistrationsFetched, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Subscribe(OnCompetitionAttachedToSuunnistajanPalvelu, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Subscribe(OnCompetitionDetachedFromSuunnistajanPalvelu, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SuunnistajanPalveluActivatedEvent>().Subscribe(OnSuunnistajanPalveluActivated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitorCountsChangedEvent>().Subscribe(OnCompetitorCountsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MobileRegistrationsReceived>().Subscribe(OnMobileRegistrationsReceived, ThreadOption.UIThread);

            PersonTypes = GetPersonTypes();

            // Define commands
            DeletePersonCommand = new DelegateCommand(OnPersonDelete);
            MovePersonToCourseCommand = new DelegateCommand<Course>(OnPersonMoveToCourse);
            CopyStartTimeCommand = new DelegateCommand(OnCopyStartTime);
            MoveToFinishAsNoTimeCommand = new DelegateCommand(OnMoveToFinishAsNoTime);
            MoveToFinishAsDnfCommand = new DelegateCommand(OnMoveToFinishAsDnf);
            MoveToFinishAsDisqCommand = new DelegateCommand(OnMoveToFinishAsDisq);
            SelectCourseCommand = new DelegateCommand<CourseButton>(OnCourseSelect);
            SetAsStartedCommand = new DelegateCommand(OnSetAsStarted);
        }

        public DelegateCommand DeletePersonCommand { get; }

        public DelegateCommand<Course> MovePersonToCourseCommand { get; }

        public DelegateCommand CopyStartTimeCommand { get; }

        public DelegateCommand MoveToFinishAsNoTimeCommand { get; }

        public DelegateCommand MoveToFinishAsDnfCommand { get; }

        public DelegateCommand MoveToFinishAsDisqCommand { get; }

        public DelegateCommand<CourseButton> SelectCourseCommand { get; }

        public DelegateCommand SetAsStartedCommand { get; }

        public Dictionary<Common.Model.Competitor.Type, string> PersonTypes { get; }

        public ObservableCollection<Person> Competitors { get; }

        public ObservableCollection<MenuItem> CourseMenus { get; }

        public ObservableCollection<CourseButton> Courses { get; set; }

        public CourseButton _selectedCourse;
        public CourseButton SelectedCourse
        {
            get => _selectedCourse;
            set => SetProperty(ref _selectedCourse, value);
        }

        /// <summary>
        /// Set true on attach or when UpdateSuunnistajanPalveluStatus succeeds, and false on detach
        /// or close. While it is false, fetched online registrations are ignored.
        /// </summary>
        private bool _suunnistajanPalveluInUse;
        public bool SuunnistajanPalveluInUse
        {
            get => _suunnistajanPalveluInUse;
            set => SetProperty(ref _suunnistajanPalveluInUse, value);
        }

        /// <summary>
        /// Stays false until a competition is loaded, and is turned off again while start times are
        /// being copied.
        /// </summary>
        private bool _allowEdit;
        public bool AllowEdit
        {
            get => _allowEdit;
            set => SetProperty(ref _allowEdit, value);
        }

        private Person _selectedPerson;
        public Person SelectedPerson
        {
            get => _selectedPerson;

            set
            {
                SetProperty(ref _selectedPerson, value);

                // Each assignment starts its own delayed publish on a thread pool task. A rapid
                // series of selections therefore publishes "StartTab" once per change, each about
                // 500 ms after its own set.
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    _eventAggregator.GetEvent<SelectedChangedEvent>().Publish("StartTab");
                });
            }
        }

        /// <summary>
        /// Mobile registrations trigger a full reload of the current course's rows.
        /// </summary>
        private void OnMobileRegistrationsReceived(string na)
        {
            LoadCompetitors(false);
        }

        private void OnCompetitorCountsChanged(string na)
        {
            UpdateButtonCountForAllCourses();
        }
        private void OnSetAsStarted()
        {
            // Marks a person as started only once; an existing SetAsStarted timestamp is kept.
            if(SelectedPerson == null || SelectedPerson.SetAsStarted != null) { return; }
            SelectedPerson.SetAsStarted = DateTime.Now;
            _personService.UpdatePerson(SelectedPerson);
        }

        private async void OnSuunnistajanPalveluActivated(string obj)
        {
            await UpdateSuunnistajanPalveluStatus();
        }

        private void OnCompetitionDetachedFromSuunnistajanPalvelu(string obj)
        {
            SuunnistajanPalveluInUse = false;
        }

        private void OnCompetitionAttachedToSuunnistajanPalvelu(string obj)
        {
            SuunnistajanPalveluInUse = true;
            LoadCompetitors(false);
        }

        private async void OnSPRegistrationsFetched(List<SPRegistration> registrations)
        {
            // The service stores the registrations first. UpsertSPRegistrations then merges the
            // stored persons into the visible list.
            if (SuunnistajanPalveluInUse == false) { return; }
            await _personService.UpsertSPRegistrations(registrations);
            UpsertSPRegistrations();
        }

        public IEventAggregator GetEventAggregator()
        {
            return _eventAggregator;
        }

        public ILogger GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// The selection is cleared before reloading so it cannot point at a person from the
        /// previous course.
        /// </summary>
        private void OnCourseSelect(CourseButton course)
        {
            SelectedCourse = course;
            SelectedPerson = null;
            LoadCompetitors(false);
        }

        private async void OnMoveToFinishAsDisq()
        {
            await MoveToFinish(ResultStatus.Disqualified);
        }
        private async void OnMoveToFinishAsDnf()
        {
            await MoveToFinish(ResultStatus.DidNotFinish);
        }
        private async void OnMoveToFinishAsNoTime()
        {
            await MoveToFinish(ResultStatus.NoTime);
        }

        /// <summary>
        /// Looks up the person's course among editable courses only, comparing names
        /// case-insensitively. A person on a non-editable course, or one whose course name has no
        /// match, gets an info message and no result is created.
        /// </summary>
        private async Task MoveToFinish(ResultStatus status)
        {
            if (SelectedPerson is null) { return; }

            IEnumerable<Course> coursesInLocale = _coursesService.GetCourses().Where(c => c.Editable);

            var personCourse = coursesInLocale.SingleOrDefault(c => c.Name.Equals(SelectedPerson.Course, StringComparison.InvariantCultureIgnoreCase));

            if (personCourse == null)
            {
                _notifierService.Info(Resources.MovePersonToCourseFirst);
            }
            else
            {
                // Row events are switched off while the result is created. On success they stay
                // off because OnNewResult removes the row. On error they are re-enabled and the
                // message is shown.
                SelectedPerson.EnableEvents(false);
                var error = await _resultsService.NewResultAsync(null, SelectedPerson, personCourse, status, SelectedPerson.StartTime, false);

                if (string.IsNullOrWhiteSpace(error))
                {
                    _eventAggregator.GetEvent<NewCardResultEvent>().Publish(new NewCardResultEventObject
                    {
                        PersonId = SelectedPerson.Id,
                        AddToRegister = false,
                        Course = personCourse.Name
                    });
                }
                else
                {
                    SelectedPerson.EnableEvents(true);
                    _notifierService.Error(error);
                }
            }
        }

        private async void OnCopyStartTime()
        {
            if (SelectedPerson is null) { return; }
            // Editing is blocked while the selected person's start time is copied to the course.
            // LoadCompetitors(true) then refreshes only the StartTime of the existing rows.
            AllowEdit = false;
            await _personService.SetStartTimeToAllPersonsOfCourseAsync(SelectedPerson.Id, SelectedPerson.StartTime);
            LoadCompetitors(true);
            AllowEdit = true;
        }

        /// <summary>
        /// Removes the finished person's row and restores the previous selection. For example, with
        /// B selected and a result for A, A is selected, removed, and B is selected again. If A
        /// itself was selected, it is restored and then cleared by the Id check. If no rows remain,
        /// the selection becomes null.
        /// </summary>
        private void OnNewResult(NewCardResultEventObject resultData)
        {
            Person person = this.Competitors.SingleOrDefault(c => c.Id == resultData.PersonId);

            if (person != null)
            {
                var prevPerson = SelectedPerson;
                SelectedPerson = person;
                Competitors.Remove(person);

                // Restore previous selected if exists.
                SelectedPerson = Competitors.Any() ? prevPerson : null;

                if(SelectedPerson != null && SelectedPerson.Id == resultData.PersonId)
                {
                    SelectedPerson = null;
                }
            }
        }

        private async void OnPersonUpdated(ModelUpdatedEvent model)
        {
            try
            {
                // Updates are ignored while the grid is empty, for example right after ClearGrid.
                if (Competitors.Any())
                {
                    var updatedPerson = model.UpdatedObject as Person;

                    // A StartTime edit that RowValidationRules rejects is not saved. Changes to
                    // other properties always go through to both services.
                    if (model.PropertyName == nameof(Person.StartTime))
                    {
                        var validator = new ValidationRules.RowValidationRules();

                        if (!validator.ValidStartTime(updatedPerson.StartTime))
                        {
                            return;
                        }
                    }

                    // The person register is updated before the person service, both with the same
                    // changed object.
                    await _personRegisterService.UpdatePersonRegisterAsync(model);
                    _personService.UpdatePerson(updatedPerson);
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// A new course only rebuilds the buttons and the move menu; the current rows stay as they
        /// are.
        /// </summary>
        private void OnNewCourseCreated(string na)
        {
            LoadCourses();
            LoadCoursesMenus();
        }

        private void OnCoursesModified(string na)
        {
            LoadCourses();
            LoadCompetitors(false);
            LoadCoursesMenus();
        }

        private void OnCompetitorsImported(string na)
        {
            LoadCourses();
            LoadCompetitors(false);
            LoadCoursesMenus();
        }

        public void OnPersonDelete()
        {
            try
            {
                if (SelectedPerson == null || !Competitors.Contains(SelectedPerson))
                {
                    return;
                }

                // The deletion runs in the confirmation callback. After it, the first remaining
                // row is selected, or nothing if the list is empty.
                _queryDialogService.YesNoConfirm(Resources.ConfirmCompetitorRemove, async () =>
                {
                    await _personService.DeletePersonAsync(SelectedPerson);

                    Competitors.Remove(SelectedPerson);
                    if (Competitors.Any())
                    {
                        SelectedPerson = Competitors.First();
                    }
                    else
                    {
                        SelectedPerson = null;
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        private void OnPersonMoveToCourse(Course course)
        {
            try
            {
                // Moving to the course the person is already on, compared case-insensitively, does
                // nothing.
                if (SelectedPerson == null || SelectedPerson.Course.Equals(course.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _personService.MovePersonToCourse(SelectedPerson, course);

                // After the service moves the person, the in-memory course name is updated. The
                // current course is then reloaded and its first row selected.
                SelectedPerson.Course = course.Name;

                LoadCompetitors(false);

                this.SelectedPerson = Competitors.FirstOrDefault();
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Editable courses are matched to their button by name. Non-editable courses all map to
        /// the single button whose course is not editable, so Single requires exactly one such
        /// button.
        /// </summary>
        private void UpdateButtonCountForCourse(Course course)
        {
            if (course.Editable == true)
            {
                Courses.Single(c => c.Course.Name == course.Name).Count = _coursesService.GetCourseCompetitorCount(course);
            }
            else
            {
                Courses.Single(c => c.Course.Editable == false).Count = _coursesService.GetCourseCompetitorCount(course);
            }
        }

        private void UpdateButtonCountForAllCourses()
        {
            foreach (var course in Courses)
            {
                UpdateButtonCountForCourse(course.Course);
            }
        }

        private void LoadCourses()
        {
            // Buttons are rebuilt from scratch in course Order, each with a fresh count from the
            // service.
            Courses.Clear();
            foreach (var course in _coursesService.GetCourses().OrderBy(c => c.Order))
            {
                if (course.Editable == true)
                {
                    Courses.Add(new CourseButton(course, _coursesService.GetCourseCompetitorCount(course)));
                }
                else
                {
                    // This overwrites the course object's own Name. The button and later lookups
                    // by SelectedCourse.Course.Name therefore use the unknown-course name.
                    course.Name = Resources.UnknownCourseName;
                    Courses.Add(new CourseButton(course, _coursesService.GetCourseCompetitorCount(course)));
                }

            }
            // A previous selection is kept if some rebuilt button has the same course name;
            // otherwise the first button is selected. The kept value is the old CourseButton
            // object, not the rebuilt one.
            if (Courses.Any())
            {
                if (SelectedCourse == null)
                {
                    SelectedCourse = Courses.First();
                }
                else
                {
                    if (!Courses.Any(c => c.Course.Name == SelectedCourse.Course.Name))
                    {
                        SelectedCourse = Courses.First();
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: courses set SelectedCourse, competitors are filtered by it, and the
        /// menu uses the move command. Editing is enabled last, before the online-service check.
        /// </summary>
        private async void OnCompetitionLoaded(string na)
        {
            LoadCourses();
            LoadCompetitors(false);
            LoadCoursesMenus();
            AllowEdit = true;
            await UpdateSuunnistajanPalveluStatus();
        }

        /// <summary>
        /// Resets to the empty state. ClearGrid detaches row observers before the rows are dropped.
        /// </summary>
        private void OnCompetitionClosed(string na)
        {
            SuunnistajanPalveluInUse = false;
            AllowEdit = false;
            Courses.Clear();
            ClearGrid();
            CourseMenus.Clear();
            SelectedPerson = null;
        }

        /// <summary>
        /// Turns the flag on only when the competition has a non-empty Id and the service reports
        /// activation. This method never turns the flag off.
        /// </summary>
        private async Task UpdateSuunnistajanPalveluStatus()
        {
            var competition = _workplaceService.GetCompetitionData();
            bool result = competition != null && (string.IsNullOrEmpty(competition.Id) == false);

            if (result)
            {
                result = await _spService.IsActivated();
            }

            if (result)
            {
                SuunnistajanPalveluInUse = true;
            }
        }

        /// <summary>
        /// Takes the persons on the selected course that have a non-blank RegistrationTime. Each is
        /// matched to a row by RegistrationTime and Name together. Unmatched persons are observed
        /// and added. For matched rows, only PaidAmount is copied, and only when it differs.
        /// </summary>
        private void UpsertSPRegistrations()
        {
            var registrations = _personService.GetPersons().Where(p =>
                p.Course == SelectedCourse.Course.Name && string.IsNullOrWhiteSpace(p.RegistrationTime) == false).ToList();

            foreach (var c in registrations)
            {
                var person = Competitors.FirstOrDefault(p =>
                    p.RegistrationTime == c.RegistrationTime && p.Name == c.Name);

                if (person == null)
                {
                    c.ObserveChanges(_eventAggregator, "GridView");
                    Competitors.Add(c);
                }
                else
                {
                    if (person.PaidAmount != c.PaidAmount)
                    {
                        person.PaidAmount = c.PaidAmount;
                    }
                }
            }
        }

        /// <summary>
        /// With update true, only StartTime is copied onto the existing rows, with events off so
        /// the copies are not published and saved again. Single throws unless the fetched list
        /// holds exactly one person per row Id; that exception is logged and reported.
        /// </summary>
        private void LoadCompetitors(bool update)
        {
            try
            {
                var competitors = _personService.GetPersons().Where(p => p.Course == SelectedCourse.Course.Name)
                    .ToList();

                if (update)
                {
                    foreach (var competitor in Competitors)
                    {
                        competitor.EnableEvents(false);
                        competitor.StartTime = competitors.Single(p => p.Id == competitor.Id).StartTime;
                        competitor.EnableEvents(true);
                    }
                    return;
                }

                // Detaches and clears the current rows before the fresh list is added.
                ClearGrid();

                competitors.ForEach(c =>
                {
                    // The "GridView" identifier ties this row's edits to the OnPersonUpdated
                    // subscription filter.
                    c.ObserveChanges(_eventAggregator, "GridView");
                    Competitors.Add(c);
                });

            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Builds one menu item per course, in Order. Each item passes the Course object to
        /// MovePersonToCourseCommand, and non-editable courses show the unknown-course name.
        /// </summary>
        private void LoadCoursesMenus()
        {
            try
            {
                CourseMenus.Clear();
                foreach (var course in _coursesService.GetCourses().OrderBy(c => c.Order))
                {
                    string courseName = course.Name;

                    if (course.Editable == false)
                    {
                        courseName = Resources.UnknownCourseName;
                    }

                    CourseMenus.Add(new MenuItem
                    {
                        Header = courseName,
                        Command = MovePersonToCourseCommand,
                        CommandParameter = course
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// ObserveChanges(null, string.Empty) detaches each row before it is removed from the
        /// collection.
        /// </summary>
        private void ClearGrid()
        {
            SelectedPerson = null;
            foreach (var competitor in Competitors)
            {
                competitor.ObserveChanges(null, string.Empty);
            }
            Competitors.Clear();
        }

        /// <summary>
        /// If the person is on the current course, a missing row is added and selected, or the
        /// existing row gets the changed fields copied over. Otherwise the view switches to the
        /// person's course, reloads it and selects the person by Id. Single requires a button for
        /// that course and the person in the reloaded rows.
        /// </summary>
        private void OnPersonRegisteredPersonUpdated(Person person)
        {
            if (person.Course == SelectedCourse.Course.Name)
            {
                var c = Competitors.SingleOrDefault(p => p.Id == person.Id);
                if (c == null)
                {
                    person.ObserveChanges(_eventAggregator, "GridView");
                    Competitors.Add(person);
                    SelectedPerson = person;
                    return;
                }

                // Events are off while fields are copied, so the copies do not come back as
                // ModelUpdated events and get saved again.
                c.EnableEvents(false);

                c.Card = person.Card;
                c.Club = person.Club;
                c.LoanCard = person.LoanCard;
                c.Name = person.Name;
                c.NoNameInResults = person.NoNameInResults;
                c.NoTime = person.NoTime;
                c.PhoneNumber = person.PhoneNumber;
                c.SetAsStarted = person.SetAsStarted;
                c.StartTime = person.StartTime;
                c.Type = person.Type;

                c.EnableEvents(true);

                SelectedPerson = c;
            }
            else
            {
                this.SelectedCourse = Courses.Single(c => c.Course.Name == person.Course);

                LoadCompetitors(false);

                SelectedPerson = this.Competitors.Single(p => p.Id == person.Id);
            }
        }

        private void OnPersonAdded(Person person)
        {
            // A null Club or StartTime is set to an empty string before ObserveChanges is called.
            if (person.Club == null)
            {
                person.Club = string.Empty;
            }

            if (person.StartTime == null)
            {
                person.StartTime = string.Empty;
            }
            person.ObserveChanges(_eventAggregator, "GridView");

            // A person on the current course is appended and selected. Otherwise the view switches
            // to the person's course, reloads it, and selects the person by Id.
            if (person.Course == SelectedCourse.Course.Name)
            {
                Competitors.Add(person);
                SelectedPerson = person;
            }
            else
            {
                this.SelectedCourse = Courses.Single(c => c.Course.Name == person.Course);

                LoadCompetitors(false);

                SelectedPerson = this.Competitors.Single(p => p.Id == person.Id);
            }
        }

        /// <summary>
        /// Display labels for competitor types; Unknown maps to an empty string.
        /// </summary>
        private static Dictionary<Common.Model.Competitor.Type, string> GetPersonTypes()
        {
            return new Dictionary<Common.Model.Competitor.Type, string>()
            {
                {Common.Model.Competitor.Type.Unknown, "" },
                {Common.Model.Competitor.Type.Man, Resources.CompetitorTypeMan },
                {Common.Model.Competitor.Type.Woman, Resources.CompetitorTypeWoman },
                {Common.Model.Competitor.Type.Boy, Resources.CompetitorTypeBoy },
                {Common.Model.Competitor.Type.Girl, Resources.CompetitorTypeGirl }
            };
        }
    }
}
