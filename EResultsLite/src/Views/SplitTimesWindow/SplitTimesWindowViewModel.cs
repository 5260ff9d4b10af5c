/*
 * Shows and edits one competitor's card punches. Show loads the split data, raw card text and
 * course details, and adds the punches to Punches. Modify copies the real punches into
 * EditablePunches as editable string rows and turns on edit mode. Add and delete work at the grid
 * row reported by the callback the view supplies. Save turns the rows back into punches, puts a
 * start punch first, writes them through the results service and reloads Punches from it. Cancel
 * asks for confirmation when anything changed.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Helpers;
using EResultsLite.Properties;
using EResultsLite.Services;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common = EResultsLite.Common;
using EResultsLite.Common.Logger;
using System.Reflection;

namespace EResultsLite.Views.SplitTimesWindow
{
    /// <summary>
    /// One editable grid row, with the punch code and time held as strings. Modified becomes true
    /// when either value actually changes, and nothing in this class sets it back to false.
    /// </summary>
    public class EditablePunch : BindableModel<EditablePunch>
    {
        private string _punch;
        private string _time;
        public EditablePunch(string punch, int time)
        {
            _punch = punch;
            // The constructor passes the same digits as both current and new value, so a
            // non-negative time is formatted by TimeHelper and a negative one is kept as its plain
            // digits.
            _time = ResolveTime(time.ToString(), time.ToString());
        }

        public bool Modified
        {
            get;set;
        }

        public string Punch
        {
            get => _punch;
            set
            {
                if (_punch != value)
                {
                    Modified = true;
                    SetProperty(ref _punch, value);
                }
            }
        }
        public string Time
        {
            get => _time;
            set
            {
                // Text that cannot be resolved returns the old value, so the edit is ignored and
                // Modified stays unchanged.
                string resolvedValue = ResolveTime(_time, value);
                if (resolvedValue != _time)
                {
                    Modified = true;
                    SetProperty(ref _time, resolvedValue);
                }
            }
        }

        /// <summary>
        /// A whole number is formatted with TimeHelper.TimeToString, but a negative number is
        /// returned as typed. Other text that TimeHelper accepts as a result time is parsed and
        /// formatted again, which normalizes how it is written. Anything else returns
        /// currentTimeString, so typing "abc" leaves the previous time in place.
        /// </summary>
        private string ResolveTime(string currentTimeString, string newTimeString)
        {
            if (int.TryParse(newTimeString, out var relativeTimeInt))
            {
                if (relativeTimeInt < 0)
                {
                    return newTimeString;
                }
                return TimeHelper.TimeToString(relativeTimeInt);
            }
            else if (TimeHelper.IsValidResultTime(newTimeString))
            {
                return TimeHelper.TimeToString(TimeHelper.ToResultTime(newTimeString).Value);
            }
            return currentTimeString;
        }
    }

    public class SplitTimesWindowViewModel : BindableBase
    {
        private readonly IResultsService _resultsService;
        private readonly Common.INotifierService _notifierService;
        private readonly IQueryDialogService _queryDialogService;        
        private Guid _competitorId;
        private Func<int> _getEditGridSelectedIndex;
        /// <summary>
        /// Records rows added or deleted since Modify. Those changes are not shown by any row's
        /// Modified flag, but Cancel still has to detect them.
        /// </summary>
        private bool _edited = false;
        private readonly Common.Logger.ILogger _logger;
         

        public ObservableCollection<PunchInfo> Punches { get; set; }

        public ObservableCollection<EditablePunch> EditablePunches { get; set; }

        public DelegateCommand ModifyCommand { get; }

        public DelegateCommand SaveCommand { get; }

        public DelegateCommand CancelCommand { get; }
        public DelegateCommand AddCommand { get; }

        public DelegateCommand DeleteCommand { get; }

        private string _rawData;
        public string RawData
        {
            get { return _rawData; }
            set
            {
                SetProperty(ref _rawData, value);
            }
        }

        private bool _isSportIdent;
        public bool IsSportIdent
        {
            get { return _isSportIdent; }
            set
            {
                SetProperty(ref _isSportIdent, value);
            }
        }

        private bool _editMode;
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                SetProperty(ref _editMode, value);
            }
        }

        private string _courseControlpoints;
        public string CourseControlPoints
        {
            get { return _courseControlpoints; }
            set
            {
                SetProperty(ref _courseControlpoints, value);
            }
        }

        private string _courseName;
        public string CourseName
        {
            get { return _courseName; }
            set
            {
                SetProperty(ref _courseName, value);
            }
        }

        public SplitTimesWindowViewModel(IResultsService resultsService, Common.INotifierService notifierService, IQueryDialogService queryDialogService, Common.Logger.ILogger logger)
        {
            _resultsService = resultsService;
            _notifierService = notifierService;
            _queryDialogService = queryDialogService;
            _logger = logger;

            Punches = new ObservableCollection<PunchInfo>();
            EditablePunches = new ObservableCollection<EditablePunch>();

            ModifyCommand = new DelegateCommand(OnModifyButtonPressed);
            SaveCommand = new DelegateCommand(OnSaveButtonPressed);
            CancelCommand = new DelegateCommand(OnCancelButtonPressed);
            AddCommand = new DelegateCommand(OnAddButtonPressed);
            DeleteCommand = new DelegateCommand(OnDeleteButtonPressed);
        }

        public void SetEditGridSelectedIndexQuery(Func<int> getEditGridSelectedIndex)
        {
            _getEditGridSelectedIndex = getEditGridSelectedIndex;
        }

        public void Show(Guid competitorId)
        {
            try
            {
                _competitorId = competitorId;
                SplitTimeData data = _resultsService.GetSplitTimeData(competitorId);
                RawData = data.RawCardData;
                IsSportIdent = data.ResultType == Common.Model.Result.ResultType.Pcard64;
                // Punches is added to here, not cleared first, so the loaded punches join whatever
                // the collection already holds.
                data.Punches.ToList().ForEach(p => Punches.Add(p));
                 
                CourseControlPoints = data.CourseControls;
                 
                CourseName = data.CourseName;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as a generic error. Properties set before the
                // failure keep their new values.
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                _notifierService.Error(Resources.UnexpectedError);
            }
        }

        private void OnModifyButtonPressed()
        {
            // Entering edit mode throws away earlier unsaved rows and the add/delete flag, and
            // rebuilds the rows from the current Punches.
            _edited = false;
            EditablePunches.Clear();
            // Punches with code "0" or a blank code are left out of the editable rows. Save adds
            // the start punch back itself.
            Punches.Where(p => p.PunchCode != "0" && !string.IsNullOrWhiteSpace(p.PunchCode))
                .ToList().ForEach(p => EditablePunches.Add(new EditablePunch(p.PunchCode, p.PunchTime)));
            EditMode = true;
        }

        private void OnSaveButtonPressed()
        {
            // Each row's time string is converted back to a number by GetResultTime.
            List<Punch> punches = EditablePunches.Select(p => new Punch(p.Punch, GetResultTime(p.Time))).ToList();
            // When any punch has code "0", the entry at index 0 of Punches goes first. Otherwise a
            // new "0" punch with time 0 is inserted.
            if (Punches.FirstOrDefault(p => p.PunchCode == "0") == null)
            {
                punches.Insert(0, new Punch("0", 0));
            }
            else
            {
                punches.Insert(0, new Punch(Punches[0].PunchCode, Punches[0].PunchTime));
            }

            // After writing, Punches is reloaded from the service, so the display shows the stored
            // data rather than the edited strings.
            _resultsService.UpdatePunches(_competitorId, punches);
            SplitTimeData data = _resultsService.GetSplitTimeData(_competitorId);
            Punches.Clear();
            data.Punches.ToList().ForEach(p => Punches.Add(p));
            EditMode = false;
        }

        private void OnCancelButtonPressed()
        {
            // Confirmation is asked when rows were added or deleted, or when any row was edited.
            // On Yes only edit mode ends. The rows stay as they are until the next Modify rebuilds
            // them.
            if (_edited || EditablePunches.Any(p => p.Modified))
            {
                _queryDialogService.YesNoConfirm(Resources.SplitTimesWindow_ConfirmCancel, () => EditMode = false);

                return;
            }
            EditMode = false;
        }

        private void OnAddButtonPressed()
        {
            // An index below zero means no row is selected, and the new row is appended. If row 2
            // is selected, the new row goes in at index 3, directly below it.
            int index = _getEditGridSelectedIndex.Invoke();
            if (index < 0)
            {
                EditablePunches.Add(new EditablePunch("0", 0));
            }
            else
            {
                EditablePunches.Insert(index + 1, new EditablePunch("0", 0));
            }
            _edited = true;
        }

        private void OnDeleteButtonPressed()
        {
            int index = _getEditGridSelectedIndex.Invoke();
            // Nothing happens when no row is selected or when the index lies outside the current
            // rows.
            if (index < 0 || index >= EditablePunches.Count)
            {
                return;
            }
            EditablePunches.RemoveAt(index);
            _edited = true;
        }

        /// <summary>
        /// A string of plain digits is taken as the number directly. Rows normally hold
        /// TimeHelper-formatted text, which goes through TimeHelper.ToResultTime instead.
        /// </summary>
        private int GetResultTime(string timeString)
        {
            if(int.TryParse(timeString, out var seconds))
            {
                return seconds;
            }
            return TimeHelper.ToResultTime(timeString).Value;
            
        }
    }
}
