/*
 * Shows the results of one selected course in a grid, with a button per editable course whose
 * label gives its result and open counts. Every reload is driven by event-aggregator
 * subscriptions: loading or closing a competition, changes to courses, imported competitors and
 * new card results. Grid edits come back as ModelUpdated<Person> events tagged "ResultsView". They
 * are written through the results service, and the grid is refreshed in place. A card read is
 * matched to one entrant and a course, and the resulting NewCardResultEvent is handled by this
 * same class to select the new row and optionally save the entrant to the register. AllowEdit is
 * switched off around multi-step operations, and edit events that arrive while it is off are
 * ignored.
 */
using EResult = EResults.CardDataManagement.Model;

using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.PluginInterfaces;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.ResultsView.ValidationRules;

using Microsoft.Practices.Prism.Commands;
using Prism.Events;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

using Microsoft.Practices.Prism.Mvvm;
using Course = EResultsLite.DTO.Course;

namespace EResultsLite.Views.ResultsView
{
    /// <summary>
    /// View model behind the results tab. SelectedCourse must be set before any grid load, because
    /// LoadResultsAsync filters by its course name.
    /// </summary>
    public class ResultsViewViewModel : BindableBase
    {

        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly IResultsService _resultsService;
        private readonly IResultNotifierService _resultNotifierService;
        private readonly ICoursesService _coursesService;
        private readonly IQueryDialogService _queryDialogService;
        private readonly IPersonRegisterService _personRegisterService;
        private readonly IPersonService _personService;
        private readonly INotifierService _notifierService;
        private readonly ICourseMatchingService _courseMatchingService;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;

        /// <summary>
        /// Backing store for SelectedCourse. LoadResultsAsync reads SelectedCourse.Course.Name, so
        /// a null value there makes a load fail inside its try block.
        /// </summary>
        public CourseButton _selectedCourse;

        private Person _selectedResult;
        /// <summary>
        /// Value of AllowEdit saved when the person register reports busy, and put back when it
        /// reports idle.
        /// </summary>
        private bool _currentAllowEditStatus;
        private bool _allowEdit;
        /// <summary>
        /// True while the results tab is active. It is written on a background thread by
        /// OnTabChanged.
        /// </summary>
        private bool _resultsTabActive;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// All collaborators are injected. Every subscription runs on the UI thread except the
        /// tab-change one, which only sets a bool.
        /// </summary>
        public ResultsViewViewModel( IResultsService resultsService, IResultNotifierService resultNotifierService, IPersonService personService, IEventAggregator eventAggregator, ICoursesService coursesService, IQueryDialogService queryDialogService, IPersonRegisterService personRegisterService, INotifierService notifierService, ICourseMatchingService courseMatchingService, ISettingsService settingsService, ILogger logger )
        {
            _resultsService = resultsService;
            _resultNotifierService = resultNotifierService;
            _eventAggregator = eventAggregator;
            _coursesService = coursesService;
            _queryDialogService = queryDialogService;
            _personRegisterService = personRegisterService;
            _personService = personService;
            _notifierService = notifierService;
            _courseMatchingService = courseMatchingService;
            _settingsService = settingsService;
            _logger = logger;
            Results = new ObservableCollection<Person>();
            CourseMenus = new ObservableCollection<MenuItem>();

            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CoursesModifiedEvent>().Subscribe(OnCoursesModified, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitorsImportedEvent>().Subscribe(OnCompetitorsImported, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NewCardResultEvent>().Subscribe(OnNewResult, ThreadOption.UIThread);
            // The filter accepts only updates tagged "ResultsView", the tag each grid row gets in
            // LoadResultsAsync. Updates raised with another identifier on the same event are not
            // handled here. Passing false means Prism keeps only a weak reference to this
            // subscriber.
            _eventAggregator.GetEvent<ModelUpdated<Person>>().Subscribe(OnResultUpdated, ThreadOption.UIThread, false, ( e => e.Identifier == "ResultsView" ));
            _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Subscribe(OnPersonRegisterBusy, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CardReadResultEvent>().Subscribe(OnCardRead, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ActiveTabChangedEvent>().Subscribe(OnTabChanged, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<NewCourseWasCreated>().Subscribe(OnNewCourseCreated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitorCountsChangedEvent>().Subscribe(OnCompetitorCountsChanged, ThreadOption.UIThread);

            PersonTypes = GetPersonTypes();
            ResultStatusTypes = GetResultStatusTypes();
            ShowPunchesCommand = new DelegateCommand(OnShowPunches);
            MoveResultToCourseCommand = new DelegateCommand<Course>(OnMoveResultToCourse);
            AddResultCommand = new DelegateCommand(OnAddResult);
            DeleteResultCommand = new DelegateCommand(OnResultDelete);
            PrintResultCommand = new DelegateCommand(OnPrintResults);
            CopyResultCommand = new DelegateCommand(OnCopyResultCommand);
            RecalculateResultCommand = new DelegateCommand(OnRecalculateResult);
            SelectCourseCommand = new DelegateCommand<CourseButton>(OnCourseSelect);
            Courses = new ObservableCollection<CourseButton>();
        }

        /// <summary>
        /// Refreshes the counts on the existing buttons without rebuilding the buttons or reloading
        /// the grid.
        /// </summary>
        private void OnCompetitorCountsChanged( string obj )
        {
            UpdateButtonCountForAllCourses();
        }

        /// <summary>
        /// Clears the selection before the full reload, so no row from the previous course stays
        /// selected.
        /// </summary>
        private async void OnCourseSelect( CourseButton course )
        {
            SelectedCourse = course;
            SelectedResult = null;
            await LoadResultsAsync(false);
        }

        #endregion Constructors

        #region Properties

        public ObservableCollection<Person> Results { get; set; }

        public ObservableCollection<MenuItem> CourseMenus { get; }
        public DelegateCommand ShowPunchesCommand { get; set; }
        public DelegateCommand<Course> MoveResultToCourseCommand { get; }
        public DelegateCommand AddResultCommand { get; }
        public DelegateCommand DeleteResultCommand { get; }
        public DelegateCommand PrintResultCommand { get; }
        public DelegateCommand CopyResultCommand { get; }
        public DelegateCommand RecalculateResultCommand { get; }
        public DelegateCommand<CourseButton> SelectCourseCommand { get; }
        public Dictionary<Competitor.Type, string> PersonTypes { get; }
        public Dictionary<Result.ResultStatus, string> ResultStatusTypes { get; }

        public ObservableCollection<CourseButton> Courses { get; set; }

        public CourseButton SelectedCourse
        {
            get => _selectedCourse;
            set => SetProperty(ref _selectedCourse, value);
        }

        /// <summary>
        /// Publishes the selected result itself as the template for a new manual result.
        /// OnAddResult publishes a fresh Person or null on the same event instead.
        /// </summary>
        private void OnCopyResultCommand()
        {
            if( SelectedResult == null )
            {
                return;
            }

            _eventAggregator.GetEvent<NewManualResultEvent>().Publish(SelectedResult);
        }

        /// <summary>
        /// The person Id is captured before reloading, because a full reload replaces every Person
        /// instance in Results. The row is then found again by Id.
        /// </summary>
        private async void OnRecalculateResult()
        {
            if( SelectedResult == null )
            {
                return;
            }

            AllowEdit = false;

            Guid personId = SelectedResult.Id;

            if( await _resultsService.RecalculateResultAsync(SelectedResult) )
            {
                await LoadResultsAsync(false);
                // Single throws unless exactly one reloaded row of the selected course has this
                // Id.
                SelectedResult = Results.Single(c => c.Id == personId);

                AllowEdit = true;
                _eventAggregator.GetEvent<FocusEvent>().Publish("ResultsTab");
            }
            else
            {
                AllowEdit = true;
            }
        }

        public Person SelectedResult
        {
            get => _selectedResult;
            // Every assignment, including null or an unchanged value, schedules its own
            // SelectedChangedEvent for "ResultsTab". It is published on a thread-pool thread about
            // 500 ms later, so several quick assignments produce several delayed publishes.
            set
            {
                SetProperty(ref _selectedResult, value);
                Task.Run(async () => {
                    await Task.Delay(500);
                    _eventAggregator.GetEvent<SelectedChangedEvent>().Publish("ResultsTab");
                });
            }
        }

        public bool AllowEdit { get => _allowEdit; set => SetProperty(ref _allowEdit, value); }

        /// <summary>
        /// Editing is switched off while the register is busy. When it is no longer busy, AllowEdit
        /// goes back to the value saved at the moment it became busy.
        /// </summary>
        private void OnPersonRegisterBusy( bool busy )
        {
            if( busy )
            {
                _currentAllowEditStatus = AllowEdit;
                AllowEdit = false;
            }
            else
            {
                AllowEdit = _currentAllowEditStatus;
            }
        }

        public IEventAggregator GetEventAggregator()
        {
            return _eventAggregator;
        }

        /// <summary>
        /// With no course selected the new-result event carries null. Otherwise it carries a new
        /// Person with only its course name filled in.
        /// </summary>
        private void OnAddResult()
        {
            if( SelectedCourse == null )
            {
                _eventAggregator.GetEvent<NewManualResultEvent>().Publish(null);
                return;
            }
            _eventAggregator.GetEvent<NewManualResultEvent>().Publish(new Person() { Course = SelectedCourse.Course.Name });
        }

        /// <summary>
        /// Returns early unless the selected row is actually in the grid. The delete runs in the
        /// callback handed to YesNoConfirm, and only the dialog call itself is inside this try
        /// block.
        /// </summary>
        public void OnResultDelete()
        {
            try
            {
                if( SelectedResult == null || !Results.Contains(SelectedResult) )
                {
                    return;
                }

                _queryDialogService.YesNoConfirm(Resources.ConfirmCompetitorRemove, async () =>
                {
                    await _resultsService.DeleteResultAsync(SelectedResult);
                    Results.Remove(SelectedResult);

                    // After a removal the first remaining row becomes selected. An empty grid
                    // leaves nothing selected.
                    if( Results.Any() )
                    {
                        SelectedResult = Results.First();
                    }
                    else
                    {
                        SelectedResult = null;
                    }
                });
            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// The register is updated first, for every property change. Then the change is saved
        /// according to the property that changed. ResultTime and StartTime are saved only when
        /// RowValidationRules accepts the value, and an invalid value is not saved at all.
        /// ResultStatus is always saved. All three then reload the grid in place, so positions and
        /// time differences are refreshed without changing the row order. Any other property is
        /// saved with UpdateResult and no reload.
        /// </summary>
        private async void OnResultUpdated( ModelUpdatedEvent model )
        {
            try
            {
                if( !AllowEdit )
                {
                    return;
                }

                await _personRegisterService.UpdatePersonRegisterAsync(model);

                // A non-Person payload stops here, after the register update has already run.
                var updatedResult = model.UpdatedObject as Person;

                if( updatedResult == null )
                {
                    return;
                }

                if( model.PropertyName == nameof(Person.ResultTime) )
                {
                    var cellValidation = new RowValidationRules();
                    if( cellValidation.ValidResultTime(updatedResult.ResultTime) )
                    {
                        _resultsService.UpdateResultTime(updatedResult.Id, updatedResult.ResultTime);
                        await LoadResultsAsync(true);
                        // Selects the updated row again by Id, using the refreshed row instance.
                        SelectedResult = Results.Single(r => r.Id == updatedResult.Id);
                        return;
                    }
                }
                else if( model.PropertyName == nameof(Person.StartTime) )
                {
                    var cellValidation = new RowValidationRules();
                    if( cellValidation.ValidStartTime(updatedResult.StartTime) )
                    {
                        _resultsService.UpdateStartTime(updatedResult);
                        await LoadResultsAsync(true);
                        SelectedResult = Results.Single(r => r.Id == updatedResult.Id);
                        return;
                    }
                }
                else if( model.PropertyName == nameof(Person.ResultStatus) )
                {
                    _resultsService.UpdateStatus(updatedResult.Id, (Result.ResultStatus) updatedResult.ResultStatus);
                    await LoadResultsAsync(true);
                    SelectedResult = Results.Single(r => r.Id == updatedResult.Id);
                    return;
                }
                else
                {
                    _resultsService.UpdateResult(updatedResult);
                }

            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        private void OnShowPunches()
        {
            if( SelectedResult == null )
            {
                return;
            }

            _eventAggregator.GetEvent<ShowSplitTimesWindowEvent>().Publish(SelectedResult.Id);
        }

        /// <summary>
        /// Clears the selection first, so the grid holds no selected row once all rows are gone.
        /// </summary>
        private void ClearGrid()
        {
            SelectedResult = null;
            //This is done to remove observer properties on ForEach
            //otherwise will these still be active on the next competition!
            foreach( Person personsResult in Results )
            {
                personsResult.ObserveChanges(null, string.Empty);
            }
            Results.Clear();
        }

        /// <summary>
        /// Rebuilds the buttons from the editable courses only, sorted by Order, and reads both
        /// counts per course from the courses service. The current selection is kept if a course
        /// with the same name is still present. Otherwise the first button is selected. With no
        /// editable courses, SelectedCourse is left as it was.
        /// </summary>
        private void LoadCourses()
        {
            Courses.Clear();

            var courses = _coursesService.GetCourses().Where(c => c.Editable).OrderBy(c => c.Order);

            foreach( Course courseItem in courses )
            {
                Courses.Add(new CourseButton(courseItem, _coursesService.GetCourseResultCount(courseItem), _coursesService.GetCourseCompetitorCount(courseItem)));
            }

            if( Courses.Any() )
            {
                if( SelectedCourse == null )
                {
                    SelectedCourse = Courses.First();
                }
                else
                {
                    // Courses are matched by exact name, because the buttons are new objects after
                    // every rebuild.
                    if( !Courses.Any(c => c.Course.Name == SelectedCourse.Course.Name) )
                    {
                        SelectedCourse = Courses.First();
                    }
                }
            }
        }

        /// <summary>
        /// Courses load first because LoadResultsAsync filters by SelectedCourse. Editing is
        /// enabled only after the grid is filled.
        /// </summary>
        private async void OnCompetitionLoaded( string na )
        {
            LoadCourses();
            await LoadResultsAsync(false);
            LoadCoursesMenus();

            AllowEdit = true;
        }

        /// <summary>
        /// Editing is disabled before the buttons, menus and grid are cleared.
        /// </summary>
        private void OnCompetitionClosed( string na )
        {
            AllowEdit = false;
            Courses.Clear();
            CourseMenus.Clear();
            ClearGrid();
            SelectedResult = null;
        }

        /// <summary>
        /// Only the buttons and the move-to-course menu change. The grid is not reloaded.
        /// </summary>
        private void OnNewCourseCreated( string na )
        {
            LoadCourses();
            LoadCoursesMenus();
        }

        /// <summary>
        /// Same rebuild order as loading a competition, but AllowEdit is left as it is.
        /// </summary>
        private async void OnCoursesModified( string obj )
        {
            LoadCourses();
            await LoadResultsAsync(false);
            LoadCoursesMenus();
        }

        private async void OnCompetitorsImported( string na )
        {
            LoadCourses();
            await LoadResultsAsync(false);
            LoadCoursesMenus();
        }

        /// <summary>
        /// Also handles the events published by AddNewResultAsync in this class. The stored result
        /// supplies the course name. If no button matches it, the buttons are rebuilt once, and
        /// Single then throws if the course is still missing. The grid is fully reloaded and the
        /// new row selected. Editing stays off until the optional register step has finished.
        /// </summary>
        private async void OnNewResult( NewCardResultEventObject resultData )
        {
            AllowEdit = false;

            Results newResult = _resultsService.GetResult(resultData.PersonId);

            SelectedCourse = Courses.SingleOrDefault(c => c.Course.Name == newResult.Course);
            if( SelectedCourse == null )
            {
                LoadCourses();
            }
            SelectedCourse = Courses.Single(c => c.Course.Name == newResult.Course);

            await LoadResultsAsync(false);
            SelectedResult = Results.Single(r => r.Id == resultData.PersonId);

            _eventAggregator.GetEvent<NewResultDataEvent>().Publish(SelectedResult.Id);

            // When AddToRegister is set, a null UpdateRegisterData means the entrant is added as
            // new. Otherwise the given register entry is updated.
            if( resultData.AddToRegister )
            {
                if( resultData.UpdateRegisterData == null )
                {
                    await AddPersonToRegister(SelectedResult);
                }
                else
                {
                    await UpdatePersonToRegister(resultData.UpdateRegisterData);
                }
            }

            AllowEdit = true;
            _eventAggregator.GetEvent<FocusEvent>().Publish("ResultsTab");
        }

        /// <summary>
        /// Loan-card entrants and NoTime results are checked by name, club and type only. A copy
        /// with Card 0 is then used, so that number is not stored. Other entrants are checked by
        /// card as well. For a new entrant, cardNo is 0 when NoTime is set, or when it is a loan
        /// card and loan cards are not to be saved. Example: a non-loan card with the NoTime flag
        /// set but a status other than NoTime is checked with its card, yet is saved with card 0.
        /// </summary>
        private async Task AddPersonToRegister( Person person )
        {
            bool personExists;

            int cardNo;

            if(person.LoanCard || person.ResultStatus == Result.ResultStatus.NoTime)
            {
                personExists = await _personRegisterService.Exists(person.Name, person.Club, person.Type);
                person = new Person()
                {
                    Card = 0,
                    Id = person.Id,
                    Name = person.Name,
                    Club = person.Club,
                    Type = person.Type,
                    LoanCard = person.LoanCard,
                    NoTime = person.NoTime
                };
            }
            else
            {
                personExists = await _personRegisterService.Exists(person.Card, person.Name, person.Club, person.Type);
            }

            if( !personExists )
            {
                cardNo = person.Card;
                if( person.NoTime )
                {
                    cardNo = 0;
                }
                bool resultSettingsSaveLoanCards = _settingsService.GetSaveLoanCardsToRegister();
                if( person.LoanCard && resultSettingsSaveLoanCards == false )
                {
                    cardNo = 0;
                }

                // With automatic saving on, the entrant is added directly. Otherwise the user
                // confirms a prompt that includes the data-consent text. Focus returns to the
                // results tab whatever the answer.
                if( _settingsService.GetSaveAutomaticallyToRegister() )
                {
                    await _personRegisterService.AddPersonAsync(person, cardNo);
                }
                else
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(Resources.ConfirmAddPersonToRegister);
                    sb.AppendLine();
                    sb.AppendLine(Resources.AddToRegisterGdprText);
                    _queryDialogService.YesNoConfirm(sb.ToString(), async ( result ) =>
                        {
                            if( result.Value )
                            {
                                await _personRegisterService.AddPersonAsync(person, cardNo);
                            }

                            _eventAggregator.GetEvent<FocusEvent>().Publish("ResultsTab");
                        }
                        );
                }
            }
        }

        /// <summary>
        /// Writes the edited fields onto the register entry identified by PersonRegisterGuid.
        /// </summary>
        private async Task UpdatePersonToRegister( Person person )
        {
            await _personRegisterService.UpdatePersonAsync(person.PersonRegisterGuid, person.Name, person.Club, person.Card, person.LoanCard, person.Type, person.PersonIdentifier);
        }

        /// <summary>
        /// When update is false, the grid is cleared and refilled with the selected course's
        /// results sorted by Position. Each row is attached with the "ResultsView" tag so its edits
        /// reach OnResultUpdated. When update is true, existing rows are matched by Id and only
        /// their position, time difference, result time and status are copied. Rows not already in
        /// the grid are skipped, and the row order is not changed.
        /// </summary>
        private async Task LoadResultsAsync( bool update )
        {
            try
            {
                if( !update )
                {
                    ClearGrid();
                }

                // The selected course is matched by exact name.
                IEnumerable<Person> unSorted =
                    from r in await _resultsService.LoadResultsAsync()
                    where ( r.Course == SelectedCourse.Course.Name )
                    select r;

                if( !update )
                {
                    unSorted = unSorted.OrderBy(r => r.Position);
                }

                unSorted.ToList().ForEach(r => {
                    if( update )
                    {
                        Person resultPerson = Results.SingleOrDefault(res => res.Id == r.Id);
                        if( resultPerson != null )
                        {
                            // Events are disabled during the copy, so these assignments are not
                            // reported back as user edits, and then re-enabled.
                            resultPerson.EnableEvents(false);
                            resultPerson.Position = r.Position;
                            resultPerson.TimeDiff = r.TimeDiff;
                            resultPerson.ResultTime = r.ResultTime;
                            resultPerson.ResultStatus = r.ResultStatus;
                            resultPerson.ResolveStatus();
                            resultPerson.EnableEvents(true);
                        }
                    }
                    else

                    {
                        r.ObserveChanges(_eventAggregator, "ResultsView");
                        Results.Add(r);
                    }
                });
            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Does nothing when no row is selected or the target course has the same name, ignoring
        /// case. Ok and Disqualified results ask whether their status should be resolved again on
        /// the new course, and the answer is passed on. Any other status is moved without
        /// re-resolving.
        /// </summary>
        private void OnMoveResultToCourse( Course course )
        {
            try
            {
                if( SelectedResult == null || SelectedResult.Course.Equals(course.Name, StringComparison.InvariantCultureIgnoreCase) )
                {
                    return;
                }
                if( SelectedResult.ResultStatus == Result.ResultStatus.Valid || SelectedResult.ResultStatus == Result.ResultStatus.Disqualified )
                {
                    _queryDialogService.YesNoConfirm(Resources.ConfirmRecalculateResults, ( result ) => { DoMoveResultToCourse(course, result.Value); });
                }
                else
                {
                    DoMoveResultToCourse(course, false);
                }
            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// The target course is selected before the full reload, so the moved row appears and can
        /// be selected by its saved Id. Single throws if the target has no button.
        /// </summary>
        private async void DoMoveResultToCourse( Course course, bool resolveNewStatus )
        {
            AllowEdit = false;

            Guid personId = SelectedResult.Id;

            await _resultsService.MoveResultToCourseAsync(SelectedResult, course.Name, resolveNewStatus);

            SelectedCourse = Courses.Single(c => c.Course.Name == course.Name);
            await LoadResultsAsync(false);
            SelectedResult = Results.Single(c => c.Id == personId);

            AllowEdit = true;
            _eventAggregator.GetEvent<FocusEvent>().Publish("ResultsTab");
        }

        /// <summary>
        /// Adds one menu item per editable course, in Order. Each item calls
        /// MoveResultToCourseCommand with its course as the parameter, so the menu and the buttons
        /// come from the same filtered list.
        /// </summary>
        private void LoadCoursesMenus()
        {
            try
            {
                CourseMenus.Clear();

                IEnumerable<Course> courses = _coursesService.GetCourses().Where(c => c.Editable).OrderBy(c => c.Order);

                foreach( Course courseItem in courses )
                {
                    CourseMenus.Add(new MenuItem { Header = courseItem.Name, Command = MoveResultToCourseCommand, CommandParameter = courseItem });
                }
            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        private void OnPrintResults()
        {
            if( SelectedResult == null )
            {
                return;
            }

            _eventAggregator.GetEvent<ManualResultsPrintEvent>().Publish(SelectedResult.Id);
        }

        /// <summary>
        /// Display labels for the status column, one per selectable status.
        /// </summary>
        private static Dictionary<Result.ResultStatus, string> GetResultStatusTypes()
        {
            return new Dictionary<Result.ResultStatus, string>
            {
                { Result.ResultStatus.Valid,        Resources.ResultStatusOk },
                { Result.ResultStatus.Disqualified, Resources.ResultStatusDisqualified },
                { Result.ResultStatus.DidNotFinish, Resources.ResultStatusDnf },
                { Result.ResultStatus.DidNotStart,  Resources.ResultStatusDns },
                { Result.ResultStatus.NoTime,       Resources.ResultStatusNoTime },
            };
        }

        /// <summary>
        /// Normal maps to an empty label, so no type text is shown for ordinary entrants.
        /// </summary>
        private static Dictionary<Competitor.Type, string> GetPersonTypes()
        {
            return new Dictionary<Competitor.Type, string>
            {
                { Competitor.Type.Unknown,   string.Empty },
                { Competitor.Type.Man,       Resources.CompetitorTypeMan },
                { Competitor.Type.Woman,     Resources.CompetitorTypeWoman },
                { Competitor.Type.Boy,       Resources.CompetitorTypeBoy },
                { Competitor.Type.Girl,      Resources.CompetitorTypeGirl },
            };
        }

        /// <summary>
        /// Runs on a background thread, as set in the constructor.
        /// </summary>
        private void OnTabChanged( ActiveTab tab )
        {
            _resultsTabActive = tab == ActiveTab.Result;
        }

        /// <summary>
        /// The card is auto-registered only when exactly one entrant has this card number. That
        /// entrant's own course is used if it is editable and its name matches exactly. Otherwise
        /// the matching service picks a course from the card data. Example: a card number held by
        /// two entrants, or by none, opens the new-result window instead.
        /// </summary>
        private async void OnCardRead( EResult.CardData data )
        {
            try
            {
                var persons = _personService.Find(data.CardNo).ToList();

                if( persons.Count == 1 )
                {
                    var courses = _coursesService.GetCourses().Where(c => c.Editable).ToList();
                    var person = persons.Single();
                    Course personsCourse = courses.SingleOrDefault(c => c.Name == person.Course);
                    if( personsCourse == null )
                    {
                        //Try to find matching course for result
                        var matchingCourse = _courseMatchingService.GetMatchingCourse(data);
                        if( matchingCourse == null )
                        {
                            ShowNewResultWindow(data);
                        }
                        else
                        {
                            await AddNewResultAsync(data, person, matchingCourse);
                        }
                    }
                    else
                    {
                        await AddNewResultAsync(data, person, personsCourse);
                    }
                }
                else
                {
                    ShowNewResultWindow(data);
                }
            }
            catch( Exception e )
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// If the service does not create the result, the new-result window opens. On success the
        /// result is announced, and a NewCardResultEvent with AddToRegister false makes OnNewResult
        /// select and show it.
        /// </summary>
        private async Task AddNewResultAsync( EResult.CardData data, Person person, Course personsCourse )
        {
            if( await _resultsService.NewResultAsync(data, person, personsCourse) )
            {
                CourseResult result = _resultsService.GetPersonResult(person.Id);
                _resultNotifierService.NotifyNewResult(result);
                _eventAggregator.GetEvent<NewCardResultEvent>()
                    .Publish(new NewCardResultEventObject()
                    {
                        PersonId = person.Id,
                        AddToRegister = false,
                        Course = personsCourse.Name
                    });

                // Any control notes on the card are listed in one warning, joined by commas.
                if( data.ControlInfo.Any() )
                {
                    _notifierService.Warning(Resources.BreakingControls + ": " + string.Join(",", data.ControlInfo));
                }
            }
            else
            {
                ShowNewResultWindow(data);
            }
        }

        private void ShowNewResultWindow( EResult.CardData data )
        {
            _eventAggregator.GetEvent<ShowNewResultWindow>().Publish(data);
        }

        /// <summary>
        /// Both counts come fresh from the courses service. Each assignment rebuilds the button
        /// label.
        /// </summary>
        private void UpdateButtonCountForCourse( Course course )
        {
            var orgButton = Courses.SingleOrDefault(c => c.Course.Name == course.Name);
            if( orgButton != null )
            {
                orgButton.OpenCount = _coursesService.GetCourseCompetitorCount(orgButton.Course);
                orgButton.ResultCount = _coursesService.GetCourseResultCount(orgButton.Course);
            }
        }

        private void UpdateButtonCountForAllCourses()
        {
            foreach( var c in Courses )
            {
                UpdateButtonCountForCourse(c.Course);
            }
        }

        #endregion Methods

        #region Child classes

        /// <summary>
        /// Button label model. Example: course "A" with 12 results and 3 open entrants reads "A  [
        /// 12/15 ]". With 0 open it reads "A  [ 12 ]".
        /// </summary>
        public class CourseButton : BindableBase
        {
            private int _resultCount;
            private int _openCount;
            private string _content;

            /// <summary>
            /// Course is set before the counts because UpdateContent reads Course.Name. The first
            /// label is built while OpenCount is still 0.
            /// </summary>
            public CourseButton( Course course, int resultCount, int openCount )
            {
                Course = course;
                ResultCount = resultCount;
                OpenCount = openCount;
            }

            public Course Course { get; }

            public int ResultCount
            {
                get => _resultCount;
                set
                {
                    SetProperty(ref _resultCount, value);
                    UpdateContent();
                }
            }

            public int OpenCount
            {
                get => _openCount;
                set
                {
                    SetProperty(ref _openCount, value);
                    UpdateContent();
                }
            }

            void UpdateContent()
            {
                if( OpenCount > 0 )
                {
                    Content = $"{Course.Name}  [ {ResultCount}/{( ResultCount + OpenCount )} ]";
                }
                else
                {
                    Content = $"{Course.Name}  [ {ResultCount} ]";
                }
            }

            public string Content
            {
                get => _content;
                set => SetProperty(ref _content, value);
            }

            /// <summary>
            /// Returns the same text as Content for the current counts.
            /// </summary>
            public override string ToString()
            {
                if( OpenCount > 0 )
                {
                    return $"{Course.Name}  [ {ResultCount}/{( ResultCount + OpenCount )} ]";
                }

                return $"{Course.Name}  [ {ResultCount} ]";
            }
        }

        #endregion Child classes
    }
}
