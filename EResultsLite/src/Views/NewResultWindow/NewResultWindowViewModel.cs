/*
 * Drives the new-result dialog. ShowAsync gathers candidate competitors: people already holding
 * the card, a copied person, register matches or a new entry. It selects the first one without a
 * result status, then derives course, status and result time from the card data. While ShowAsync
 * runs, _isLoaded is false, so the property setters do not cascade. After that, changing
 * competitor, course or start time re-runs the resolve steps, which depend on each other through
 * SelectedCourse and _matchingCourse. SaveAsync passes the selection to the results service and
 * publishes events on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EResults.CardDataManagement.Model;
using EResults.UtilityClasses;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using static EResultsLite.Common.Model.Competitor;
using static EResultsLite.Common.Model.Result;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using Type = EResultsLite.Common.Model.Competitor.Type;

namespace EResultsLite.Views.NewResultWindow
{
    public class NewResultWindowViewModel : BindableBase
    {
        private readonly IPersonService _personService;
        private readonly IPersonRegisterService _personRegisterService;
        private readonly ICoursesService _coursesService;
        private readonly IResultsService _resultsService;
        private readonly IResultNotifierService _resultNotifierService;
        private readonly INotifierService _notifierService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICourseMatchingService _courseMatchingService;
        private readonly ILogger _logger;

        /// <summary>
        /// Stays false until ShowAsync has set every initial value, so the SelectedCourse,
        /// SelectedCompetitor and StartTime setters skip their follow-up logic during loading.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Null when the dialog was opened without a read card; many branches below switch on this.
        /// </summary>
        private CardData _cardData;
        /// <summary>
        /// Course the card's punches match, as found by the course matching service. It stays null
        /// without card data or when no course matches.
        /// </summary>
        private Course _matchingCourse;
        private Person _copyPerson;
        /// <summary>
        /// Applied once by ResolveSelectedCourse and then cleared, so later competitor changes do
        /// not force it again.
        /// </summary>
        private string _predefinedCourse;

        // ReSharper disable InconsistentNaming
        public ObservableCollection<Person> FoundCompetitors { get; set; }
        public Dictionary<ResultStatus, string> Statuses { get; }
        public Dictionary<Type, string> PersonTypes { get; }

        private ResultStatus _selectedStatus;

        public ResultStatus SelectedStatus
        {
            get => _selectedStatus;
            set => SetProperty(ref _selectedStatus, value);
        }

        /// <summary>
        /// Editable courses plus one appended placeholder entry with NewCourse set. The
        /// placeholder's name stands for creating a new course.
        /// </summary>
        public List<Course> Courses { get; }

        private Course _selectedCourse;

        public Course SelectedCourse
        {
            get => _selectedCourse;

            set
            {
                SetProperty(ref _selectedCourse, value);

                // After loading, a course change re-derives the status, the matching-course hint
                // and the result time.
                if (_isLoaded)
                {
                    OnSelectedCourseChanged();
                }
            }
        }

        private Person _selectedCompetitor;

        public Person SelectedCompetitor
        {
            get => _selectedCompetitor;

            set
            {
                SetProperty(ref _selectedCompetitor, value);

                // After loading, this reloads loan card, start time, course, status and time. The
                // StartTime and SelectedCourse setters it triggers run their own follow-ups too,
                // so ResolveTime runs several times per change.
                if (_isLoaded)
                {
                    OnSelectedCompetitorChanged();
                }
            }
        }

        private string _resultTime;

        public string ResultTime
        {
            get => _resultTime;
            set => SetProperty(ref _resultTime, value);
        }

        private string _startTime;

        public string StartTime
        {
            get => _startTime;
            set
            {
                SetProperty(ref _startTime, value);
                // Validation may reset StartTime to empty. That re-enters this setter once with a
                // blank value, which passes validation.
                if (_isLoaded)
                {
                    ValidateStartTimeAndUpdateResult();
                }
            }
        }

        public bool _hasPunches;

        public bool HasPunches
        {
            get => _hasPunches;
            set => SetProperty(ref _hasPunches, value);
        }

        public string _punches;

        public string Punches
        {
            get => _punches;
            set => SetProperty(ref _punches, value);
        }

        private string _errors;

        public string Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }

        private bool _isLoanCard;

        public bool IsLoanCard
        {
            get => _isLoanCard;
            set => SetProperty(ref _isLoanCard, value);
        }

        private bool _hasMatchingCourse;

        public bool HasMatchingCourse
        {
            get => _hasMatchingCourse;
            set => SetProperty(ref _hasMatchingCourse, value);
        }

        private string _matchingCourseInfoText;

        public string MatchingCourseInfoText
        {
            get => _matchingCourseInfoText;
            set => SetProperty(ref _matchingCourseInfoText, value);
        }

        private bool _hasBreakingControls;

        public bool HasBreakingControls
        {
            get => _hasBreakingControls;
            set => SetProperty(ref _hasBreakingControls, value);
        }

        private string _breakingControlsInfoText;

        public string BreakingControlsInfoText
        {
            get => _breakingControlsInfoText;
            set => SetProperty(ref _breakingControlsInfoText, value);
        }

        private bool _allowEdit;

        public bool AllowEdit
        {
            get => _allowEdit;
            set => SetProperty(ref _allowEdit, value);
        }

        private bool _allowTimeModify;

        public bool AllowTimeModify
        {
            get => _allowTimeModify;
            set => SetProperty(ref _allowTimeModify, value);
        }
        // ReSharper restore InconsistentNaming

        public NewResultWindowViewModel(
            IPersonService personService,
            IPersonRegisterService personRegisterService,
            ICoursesService coursesService,
            IResultsService resultsService,
            IResultNotifierService resultNotifierService,
            INotifierService notifierService,
            IEventAggregator eventAggregator,
            ICourseMatchingService courseMatchingService,
            ILogger logger)
        {
            _personService = personService;
            _personRegisterService = personRegisterService;
            _coursesService = coursesService;
            _resultsService = resultsService;
            _resultNotifierService = resultNotifierService;
            _notifierService = notifierService;
            _eventAggregator = eventAggregator;
            _courseMatchingService = courseMatchingService;
            _logger = logger;

            // Later code finds the placeholder with Single, so it must stay the only entry with
            // NewCourse set.
            Courses = _coursesService.GetCourses().Where(c => c.Editable).ToList();
            Courses.Add(new Course(Guid.NewGuid()) {Editable = false, NewCourse = true, Name = Resources.CreateNew});
            
            FoundCompetitors = new ObservableCollection<Person>();
            Statuses = GetResultsStatuses();
            PersonTypes = GetPersonTypes();
            AllowEdit = true;
        }

        public async Task<bool> ShowAsync(CardData cardData, Person copyPerson, string predefinedCourse)
        {
            try
            {
                _cardData = cardData;
                _copyPerson = copyPerson;
                _predefinedCourse = predefinedCourse;
                // Stays 0 without card data, and AddNewCompetitorsAsync treats 0 as no card to
                // look up.
                var newCompetitorCardNumber = 0;
                if (cardData != null)
                {
                    _matchingCourse = _courseMatchingService.GetMatchingCourse(cardData);

                    // People already holding this card number become candidates. Those whose
                    // Result is zero or negative get their ResultTime cleared.
                    _personService.Find(cardData.CardNo)
                        .Select(p =>
                        {
                            if (p.Result <= 0)
                            {
                                p.ResultTime = string.Empty;
                            }

                            return p;
                        })
                        .ToList()
                        .ForEach(FoundCompetitors.Add);

                    newCompetitorCardNumber = cardData.CardNo;
                    if (cardData.Punches.Any())
                    {
                        HasPunches = true;
                        // Punch codes are joined with commas, leaving out entries with code "250";
                        // for example codes 31, 45, 250 show as "31,45".
                        Punches = string.Join(",", cardData.Punches.Where(p => p.Code != "250").Select(p => p.Code));
                    }
                }
                else
                {
                    AllowTimeModify = true;
                }

                var createNewCourseName = Courses.Single(crs => crs.NewCourse).Name;

                // Competitors with a blank course get the placeholder name. ResolveSelectedCourse
                // later replaces it with the matching course when there is one.
                FoundCompetitors.Where(c => string.IsNullOrWhiteSpace(c.Course))
                    .ForEach(c => c.Course = createNewCourseName);

                // New candidate rows start on the matching course if there is one, else on the
                // placeholder.
                var courseName = _matchingCourse == null ? createNewCourseName : _matchingCourse.Name;

                await SetPersonRegisterIdAsync(FoundCompetitors);

                await AddNewCompetitorsAsync(newCompetitorCardNumber, courseName);

                // First throws if every candidate already has a result status; the catch below
                // then makes ShowAsync return false.
                SelectedCompetitor = FoundCompetitors.First(c => !c.ResultStatus.HasValue);
                StartTime = SelectedCompetitor.StartTime;
                IsLoanCard = SelectedCompetitor.LoanCard;
                // The course is resolved before status and time because both read SelectedCourse.
                // _isLoaded is set last so none of these assignments cascade.
                ResolveSelectedCourse();
                ResolveSelectedStatus();
                ResolveTime();
                ReportBreakingControlUnits();
                NotifyCardRead();
                _isLoaded = true;

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                _notifierService.Error(Resources.UnexpectedError);
                return false;
            }
        }

        private void NotifyCardRead()
        {
            if (_cardData == null)
            {
                return;
            }

            _resultNotifierService.NotifyNewResult(SelectedStatus, IsLoanCard);
        }

        /// <summary>
        /// Looks each competitor up in the person register by card, name, club and type. The
        /// register id is set only on exactly one match; zero or several matches leave it as it
        /// was.
        /// </summary>
        private async Task SetPersonRegisterIdAsync(ObservableCollection<Person> foundCompetitors)
        {
            foreach (var competitor in foundCompetitors)
            {
                var findFromRegister =
                    await _personRegisterService.FindAsync(competitor.Card, competitor.Name, competitor.Club,
                        competitor.Type);

                if (findFromRegister.Count == 1)
                {
                    competitor.PersonRegisterGuid = findFromRegister.Single().PersonRegisterGuid;
                }
            }
        }

        /// <summary>
        /// Adds extra candidate rows in one of three ways. With a copied person, it adds a copy
        /// with a blank name. If people already hold the card, or no card number was given, it adds
        /// a generic new-competitor row. Otherwise it adds one row per register person found for
        /// the card, or a blank-name row when none is found. For example, an unheld card 12345 with
        /// two register matches yields two rows, both on courseName.
        /// </summary>
        private async Task AddNewCompetitorsAsync(int newCompetitorCardNumber, string courseName)
        {
            if (_copyPerson != null)
            {
                FoundCompetitors.Add(
                    new Person
                    {
                        Card = _copyPerson.Card,
                        Club = _copyPerson.Club,
                        Type = _copyPerson.Type,
                        Name = string.Empty,
                        Course = _copyPerson.Course,
                        StartTime = _copyPerson.StartTime,
                        LoanCard = _copyPerson.LoanCard
                    }
                );
            }
            else if (FoundCompetitors.Any() || newCompetitorCardNumber <= 0)
            {
                // This row lets the operator still add someone new when the card already has
                // holders or no card was read.
                FoundCompetitors.Add(new Person
                {
                    Card = newCompetitorCardNumber,
                    Name = Resources.NewCompetitor,
                    Course = courseName
                });
            }
            else
            {
                var searchResult = await _personRegisterService.FindAsync(newCompetitorCardNumber);

                // A null reply is handled like an empty one.
                if (searchResult == null || !searchResult.FoundPersons.Any())
                {
                    FoundCompetitors.Add(new Person
                    {
                        Card = newCompetitorCardNumber,
                        Name = string.Empty,
                        Course = courseName
                    });
                }
                else
                {
                    foreach (var foundPerson in searchResult.FoundPersons)
                    {
                        FoundCompetitors.Add(new Person
                        {
                            PersonRegisterGuid = foundPerson.PersonRegisterGuid,
                            Card = newCompetitorCardNumber,
                            Name = foundPerson.Name,
                            Club = foundPerson.Club,
                            Type = foundPerson.Type,
                            LoanCard = foundPerson.LoanCard,
                            Course = courseName
                        });
                    }
                }
            }

            OnPropertyChanged(nameof(FoundCompetitors));
        }

        /// <summary>
        /// Runs only for read cards whose ControlInfo has entries. The entries follow the label,
        /// separated by commas.
        /// </summary>
        private void ReportBreakingControlUnits()
        {
            if (_cardData == null)
            {
                return;
            }

            if (!_cardData.ControlInfo.Any())
            {
                return;
            }

            HasBreakingControls = true;
            BreakingControlsInfoText = Resources.BreakingControls + ": " + string.Join(",", _cardData.ControlInfo);
        }

        /// <summary>
        /// Uses the copied person's result if there is one, or zero when no card was read.
        /// Otherwise the results service computes the time from the card, SelectedCourse and
        /// StartTime. If that fails, the inputs are logged, an error is shown, and ResultTime keeps
        /// its previous value.
        /// </summary>
        private void ResolveTime()
        {
            if (_copyPerson != null)
            {
                ResultTime = TimeHelper.TimeToString(_copyPerson.Result);
                return;
            }

            if (_cardData == null)
            {
                ResultTime = TimeHelper.TimeToString(0);
                return;
            }

            try
            {
                ResultTime = _resultsService.GetResultTime(_cardData, SelectedCourse, StartTime);

            }
            catch (Exception ex)
            {
                var parameters = $"{_cardData.RawCardData}|{SelectedCourse.Name}|{StartTime}";

                _logger.Error(MethodBase.GetCurrentMethod(), parameters, ex);

                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// Editing is disabled during the save, which also disables the OK button bound to
        /// AllowEdit. An empty or whitespace response means success. Any other text is shown in
        /// Errors and editing is re-enabled.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                AllowEdit = false;

                // Without card data the time is the one the operator typed, so it is copied onto
                // the competitor before saving.
                var useCompetitorResultTime = _cardData == null;

                if (useCompetitorResultTime)
                {
                    SelectedCompetitor.ResultTime = ResultTime;
                }

                SelectedCompetitor.NoTime = SelectedStatus == ResultStatus.NoTime;

                var newResultResponse = await _resultsService.NewResultAsync(
                    _cardData,
                    SelectedCompetitor,
                    SelectedCourse,
                    SelectedStatus,
                    StartTime,
                    useCompetitorResultTime,
                    _copyPerson?.Id);

                if (string.IsNullOrWhiteSpace(newResultResponse))
                {
                    // UpdateRegisterData carries the competitor only when a register id is set;
                    // otherwise it is null.
                    _eventAggregator.GetEvent<NewCardResultEvent>().Publish(new NewCardResultEventObject
                    {
                        PersonId = SelectedCompetitor.Id,
                        AddToRegister = true,
                        Course = SelectedCourse.Name,

                        UpdateRegisterData = 
                            SelectedCompetitor.PersonRegisterGuid == Guid.Empty
                            ? null : SelectedCompetitor
                    });

                    // Saving on the placeholder course creates a course, which is announced
                    // separately.
                    if (SelectedCourse.NewCourse)
                    {
                        _eventAggregator.GetEvent<NewCourseWasCreated>().Publish(string.Empty);
                    }

                    return true;
                }

                Errors = newResultResponse;
                AllowEdit = true;
            }
            catch (Exception ex)
            {
                AllowEdit = true;
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                _notifierService.Error(Resources.UnexpectedError);
                return false;
            }

            return false;
        }

        /// <summary>
        /// True when the selected competitor already has a result status; the window then asks for
        /// confirmation before saving.
        /// </summary>
        public bool ConfirmSave()
        {
            return SelectedCompetitor.ResultStatus.HasValue;
        }

        private void OnSelectedCourseChanged()
        {
            ResolveSelectedStatus();
            ResolveCourseExtraData();
            ResolveTime();
        }

        private void OnSelectedCompetitorChanged()
        {
            IsLoanCard = SelectedCompetitor.LoanCard;
            StartTime = SelectedCompetitor.StartTime;
            ResolveSelectedCourse();
            ResolveSelectedStatus();
            ResolveTime();
        }

        /// <summary>
        /// Rules apply in order: a copied person's status first; then NoTime when no card was read
        /// or the competitor is flagged NoTime. Next comes Ok on the placeholder course or when
        /// punches match the selected course; anything else is Disqualified. For example, punches
        /// matching "A" with "B" selected give Disqualified.
        /// </summary>
        private void ResolveSelectedStatus()
        {
            if (_copyPerson != null)
            {
                SelectedStatus = _copyPerson.ResultStatus.Value;
            }
            else if ((_cardData == null) || SelectedCompetitor.NoTime)
            {
                SelectedStatus = ResultStatus.NoTime;
            }
            else if (SelectedCourse.NewCourse || PunchesMatchToSelectedCourse())
            {
                SelectedStatus = ResultStatus.Valid;
            }
            else
            {
                SelectedStatus = ResultStatus.Disqualified;
            }
        }

        /// <summary>
        /// A preset course must exist in Courses by exact name, since Single throws otherwise.
        /// Without card data, a copied person's course is used, else the first real course, else
        /// the placeholder.
        /// </summary>
        private void ResolveSelectedCourse()
        {
            if (!string.IsNullOrWhiteSpace(_predefinedCourse))
            {
                SelectedCourse = Courses.Single(c => c.Name == _predefinedCourse);
                _predefinedCourse = null;
                return;
            }

            if (_cardData == null)
            {
                var course = Courses.FirstOrDefault(c => !c.NewCourse);

                if (_copyPerson != null)
                {
                    course = Courses.Single(c => c.Name == _copyPerson.Course);
                }
                
                SelectedCourse = course ?? Courses.Single(c => c.NewCourse);
                return;
            }

            if (_matchingCourse != null)
            {
                // A competitor whose course was blank got the placeholder name in ShowAsync, so it
                // takes the matching course here.
                if (SelectedCompetitor.Course == Courses.Single(c => c.NewCourse).Name)
                {
                    SelectedCourse = _matchingCourse;
                }
                else
                {
                    // Names are compared ignoring case, and an unknown name falls back to the
                    // placeholder. SingleOrDefault throws if two courses differ only by case.
                    SelectedCourse = Courses.SingleOrDefault(c => 
                                         c.Name.Equals(SelectedCompetitor.Course, StringComparison.InvariantCultureIgnoreCase)
                                     ) ?? Courses.Single(c => c.NewCourse);
                }
            }
            else
            {
                SelectedCourse = Courses.SingleOrDefault(c =>
                                     c.Name.Equals(SelectedCompetitor.Course,
                                         StringComparison.InvariantCultureIgnoreCase)) ?? Courses.Single(c => c.NewCourse);
            }

            // Only the card path reaches this; the early returns above leave the matching-course
            // hint as it was.
            ResolveCourseExtraData();
        }

        /// <summary>
        /// Shows the hint only when the punches match a course other than the one selected.
        /// </summary>
        private void ResolveCourseExtraData()
        {
            if (PunchesMatchToOtherCourseButNotSelected())
            {
                HasMatchingCourse = true;
                MatchingCourseInfoText = Resources.PunchesMatchCourse + ": '" + _matchingCourse.Name + "'";
            }
            else
            {
                HasMatchingCourse = false;
            }
        }

        /// <summary>
        /// Compared ignoring case. It is false when nothing matched, for example when no card was
        /// read.
        /// </summary>
        private bool PunchesMatchToSelectedCourse()
        {
            return
                _matchingCourse != null
                && _matchingCourse.Name.Equals(SelectedCourse.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool PunchesMatchToOtherCourseButNotSelected()
        {
            return
                _matchingCourse != null
                && !_matchingCourse.Name.Equals(SelectedCourse.Name, StringComparison.InvariantCultureIgnoreCase);
        }
        
        private void ValidateStartTimeAndUpdateResult()
        {
            // A blank start time is allowed. An invalid one triggers an error and is cleared, and
            // the result time is recomputed either way.
            if (!string.IsNullOrWhiteSpace(_startTime)
                && !TimeHelper.IsValidTime(_startTime))
            {
                _notifierService.Error(Resources.InvalidStartTime);
                StartTime = string.Empty;
            }

            ResolveTime();
        }

        /// <summary>
        /// Maps each result status to its display text for the status picker.
        /// </summary>
        private static Dictionary<ResultStatus, string> GetResultsStatuses()
        {
            return new Dictionary<ResultStatus, string>
            {
                {ResultStatus.Valid, Resources.ResultStatusOk},
                {ResultStatus.Disqualified, Resources.ResultStatusDisqualified},
                {ResultStatus.DidNotFinish, Resources.ResultStatusDnf},
                {ResultStatus.DidNotStart, Resources.ResultStatusDns},
                {ResultStatus.NoTime, Resources.ResultStatusNoTime}
            };
        }

        /// <summary>
        /// Maps each competitor type to its display text; Unknown shows as empty text.
        /// </summary>
        private static Dictionary<Type, string> GetPersonTypes()
        {
            return new Dictionary<Type, string>
            {
                {Type.Unknown, ""},
                {Type.Man, Resources.CompetitorTypeMan},
                {Type.Woman, Resources.CompetitorTypeWoman},
                {Type.Boy, Resources.CompetitorTypeBoy},
                {Type.Girl, Resources.CompetitorTypeGirl}
            };
        }
    }
}
