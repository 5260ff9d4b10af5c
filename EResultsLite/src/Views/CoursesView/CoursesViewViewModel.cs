/*
 * Keeps the editable list of courses for the open competition in step with the course service and
 * the rest of the app through Prism events. Competition load and close events fill or empty the
 * list and switch AllowEdit, while creation and import events reload it from the service. Each
 * listed course is passed the event aggregator through ObserveChanges, and ModelUpdated<Course>
 * events arrive in OnCourseUpdated, which validates the edit, asks for confirmation when results
 * exist and then saves through UpdateCourse. Adding, deleting, and renaming or reordering a course
 * publish CoursesModifiedEvent for other views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;

namespace EResultsLite.Views.CoursesView
{
    /// <summary>
    /// Every handler catches its own exceptions, logs them with the method name and shows a generic
    /// error toast instead of letting them reach the view.
    /// </summary>
    public class CoursesViewViewModel : BindableBase
    {
        private readonly ICoursesService _coursesService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IQueryDialogService _queryDialogService;
        private readonly INotifierService _notifierService;
        private readonly ILogger _logger;

        /// <summary>
        /// False until a competition is loaded and again after it is closed; OnCourseUpdated
        /// ignores every edit while it is false.
        /// </summary>
        private bool _allowEdit;
        /// <summary>
        /// The delete command acts on this course.
        /// </summary>
        private Course _selectedCourse;

        /// <summary>
        /// Holds only courses whose Editable flag is set, sorted by Order when loaded; a course
        /// added with the button is appended at the end.
        /// </summary>
        public ObservableCollection<Course> Courses { get; }

        public DelegateCommand AddCourseCommand { get; }
        public DelegateCommand DeleteCourseCommand { get; }

        public bool AllowEdit
        {
            get => _allowEdit;
            set => SetProperty(ref _allowEdit, value);
        }

        public Course SelectedCourse
        {
            get => _selectedCourse;
            set => SetProperty(ref _selectedCourse, value);
        }

        public CoursesViewViewModel(ICoursesService coursesService, IQueryDialogService queryDialogService
            ,IEventAggregator eventAggregator, INotifierService notifierService, ILogger logger)
        {
            _coursesService = coursesService;
            _eventAggregator = eventAggregator;
            _notifierService = notifierService;
            _queryDialogService = queryDialogService;
            _logger = logger;
            Courses = new ObservableCollection<Course>();

            AddCourseCommand = new DelegateCommand(OnAddButtonPress);
            DeleteCourseCommand = new DelegateCommand(OnDeleteButtonPress);

            // All subscriptions run on the UI thread because the handlers change the bound Courses
            // collection and SelectedCourse.
            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ModelUpdated<Course>>().Subscribe(OnCourseUpdated, ThreadOption.UIThread);

            // The payload of these events is ignored; each one reloads the whole list from the
            // service.
            _eventAggregator.GetEvent<NewCourseWasCreated>().Subscribe(_ => LoadCourses(), ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitorsImportedEvent>().Subscribe(_ => LoadCourses(), ThreadOption.UIThread);
            _eventAggregator.GetEvent<CoursesImportedEvent>().Subscribe(_ => LoadCourses(), ThreadOption.UIThread);
        }

        private void OnCompetitionLoaded(string noData)
        {
            LoadCourses();
            AllowEdit = true;
        }

        private void OnCompetitionClosed(string noData)
        {
            AllowEdit = false;
            ClearCourses();
            SelectedCourse = null;
        }

        /// <summary>
        /// Clears the selection first, then passes a null aggregator to ObserveChanges on each
        /// course, in place of the one given when it was listed, before the courses are dropped.
        /// </summary>
        private void ClearCourses()
        {
            SelectedCourse = null;
            foreach (var course in Courses)
            {
                course.ObserveChanges(null, string.Empty);
            }
            Courses.Clear();
        }

        private void OnAddButtonPress()
        {
            try
            {
                // The service creates the course; giving it the aggregator is what lets its later
                // edits reach OnCourseUpdated.
                var course = _coursesService.CreateNewCourse();
                course.ObserveChanges(_eventAggregator, string.Empty);
                Courses.Add(course);
                _eventAggregator.GetEvent<CoursesModifiedEvent>().Publish(string.Empty);
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        public void OnDeleteButtonPress()
        {
            try
            {
                // The question grows with what would be lost: no competitors gives
                // ConfirmCourseRemove, competitors without results give
                // ConfirmCourseAndCompetitorsRemove, and competitors with results put
                // CourseHasResults2 before that.
                var question = Properties.Resources.ConfirmCourseRemove;
                if (_coursesService.CourseHasCompetitors(SelectedCourse.Name))
                {
                    question = _coursesService.CourseHasResults(SelectedCourse.Name) ?
                        Properties.Resources.CourseHasResults2 + " " + Properties.Resources.ConfirmCourseAndCompetitorsRemove :
                        Properties.Resources.ConfirmCourseAndCompetitorsRemove;
                }
                // The lambda takes no arguments, so the Action overload of YesNoConfirm is used
                // and the lambda is its confirmed callback; SelectedCourse is read again when it
                // runs, so the course deleted is whichever is selected at that moment.
                _queryDialogService.YesNoConfirm(question, () =>
                {
                    _coursesService.DeleteCourse(SelectedCourse.Name);
                    Courses.Remove(SelectedCourse);
                    _eventAggregator.GetEvent<CoursesModifiedEvent>().Publish(string.Empty);
                });

            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// model.OriginalValue holds the value before the edit, while the course object already
        /// holds the new one.
        /// </summary>
        private void OnCourseUpdated(ModelUpdatedEvent model)
        {
            try
            {
                if (!AllowEdit)
                    return;

                var course = model.UpdatedObject as Course;
                // This is the name UpdateCourse passes to the service along with the course, and
                // the name put back if a rename is refused; on a rename it becomes the old name.
                var storedCourseName = course.Name;
                // Only name and order edits set this and so publish CoursesModifiedEvent; codes
                // and other properties are saved without it.
                var sendUpdatedEvent = false;
                var nameEdited = false;

                if (model.PropertyName == nameof(Course.Name)) // if name, validate before anything else
                {
                    storedCourseName = model.OriginalValue.ToString();

                    var nameValidator = new ValidationRules.RowValidationRules();
                    if (storedCourseName == course.Name || !nameValidator.ValidCourseName(course.Name))
                        return; // this happens when user has selected name and cleared it

                    sendUpdatedEvent = true;
                    nameEdited = true;
                }

                // An order of zero or below is not saved; the edited value stays on the course
                // object.
                if (model.PropertyName == nameof(Course.Order))
                {
                    var orderValidator = new ValidationRules.RowValidationRules();
                    if (!orderValidator.ValidOrder(course.Order))
                        return;

                    sendUpdatedEvent = true;
                }

                if (model.PropertyName == nameof(Course.Codes)) // if codes, remove white spaces if needed
                {
                    // Normalises the comma list, e.g. " 31, 32,,33" becomes "31,32,33": empty
                    // entries are dropped and each code is trimmed, but an entry of spaces alone
                    // trims to empty and stays, so "31, ,32" gives "31,,32". Null codes become an
                    // empty string.
                    var originalCodeList = course.Codes ?? string.Empty;
                    var updatedCodeList = string.Join(",",
                            originalCodeList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim())
                        );
                    if (updatedCodeList != originalCodeList)
                    {
                        // The rewrite is done with the course's events switched off so this
                        // correction is not handled as another codes edit.
                        course.EnableEvents(false);
                        course.Codes = updatedCodeList;
                        course.EnableEvents(true);
                    }

                    // Changing the codes of a course with results needs consent; the lambda has a
                    // bool? parameter, so the overload that reports the answer either way is used.
                    if (_coursesService.CourseHasResults(course.Name))
                    {
                        _queryDialogService.YesNoConfirm(Properties.Resources.CourseHasResults, result =>
                        {
                            // Only an explicit yes saves; No or a null answer restores
                            // model.OriginalValue, the text as it was before the edit, not its
                            // normalised form.
                            if (result.HasValue && result.Value)
                            {
                                UpdateCourse(storedCourseName, course, sendUpdatedEvent, nameEdited);
                            }
                            else
                            {
                                course.EnableEvents(false);
                                course.Codes = model.OriginalValue.ToString();
                                course.EnableEvents(true);
                            }
                        });
                    }
                    else
                    {
                        UpdateCourse(storedCourseName, course, sendUpdatedEvent, nameEdited);
                    }
                }
                else
                {
                    // Name, order and other property edits reach here once their checks pass.
                    UpdateCourse(storedCourseName, course, sendUpdatedEvent, nameEdited);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        /// <summary>
        /// On a rename the new name must not already be found by the service; e.g. renaming A to B
        /// while B exists puts A back on the edited course and shows an error instead of saving.
        /// Other edits skip the lookup and always save.
        /// </summary>
        private void UpdateCourse(string storedCourseName, Course course, bool sendUpdatedEvent, bool nameEdited)
        {
            if (nameEdited ? _coursesService.GetCourse(course.Name) == null : true)
            {
                _coursesService.UpdateCourse(storedCourseName, course);
                if (sendUpdatedEvent)
                    _eventAggregator.GetEvent<CoursesModifiedEvent>().Publish(string.Empty);
            }
            else
            {
                // The old name is put back on the edited course, with events off so the restore
                // is not handled as a new rename.
                course.EnableEvents(false);
                course.Name = storedCourseName;
                course.EnableEvents(true);
                _notifierService.Error(Properties.Resources.CourseWithSameNameAlreadyExists);
            }
        }

        private void LoadCourses()
        {
            try
            {
                // Clearing first means the several events that trigger a reload never leave
                // duplicates in the list.
                ClearCourses();
                // Only courses flagged Editable are listed, in ascending Order, and each gets the
                // aggregator just as an added course does.
                _coursesService.GetCourses()
                    .Where(c => c.Editable).OrderBy(c => c.Order).ToList()
                    .ForEach(c =>
                    {
                        c.ObserveChanges(_eventAggregator, string.Empty);
                        Courses.Add(c);
                    });
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }
    }
}
