/*
 * Bindable row for a competitor in the start list and results: the competitor's data, the name of
 * the course, and once a result is read its status, time in seconds, place and gap to the leader.
 */
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.Helpers;
using System;

namespace EResultsLite.DTO
{
    /// <summary>
    /// The constructors write the backing fields directly instead of going through the properties,
    /// so SetProperty never runs while a Person is being built; only later assignments pass through
    /// it.
    /// </summary>
    public class Person : BindableModel<Person>
    {
        private Guid _id;
        private string _name;
        private string _club;
        private int _card;
        private string _course;
        private int _courseOrder;
        /// <summary>
        /// Null means no result has been read yet; ResultTimeComparer sorts such persons after
        /// every status.
        /// </summary>
        private Result.ResultStatus? _resultStatus;
        private int _result;
        private string _resultTime;
        private string _startTime;
        /// <summary>
        /// Place, gap in seconds and gap text are not set by the competitor constructor, so they
        /// stay 0, 0 and null until they are assigned.
        /// </summary>
        private int _position;
        private int _diff;
        private string _timeDiff;
        private bool _noTime;
        private bool _loanCard;
        private bool _noNameInResults;
        private string _phoneNumber;
        private string _personIdentifier;
        private string _paidAmount;
        private string _registrationTime;
        private TimeSpan? _personAddTime;
        private Competitor.Type _type;
        private DateTime? _setAsStarted;
        private DateTime _created;
        /// <summary>
        /// Only the copy constructor carries this value; a Person built from a Competitor has an
        /// empty Guid here.
        /// </summary>
        private Guid _personRegisterGuid;

        public Guid Id { get => _id; set => SetProperty(ref _id, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Club { get => _club; set => SetProperty(ref _club, value); }
        public int Card { get => _card; set => SetProperty(ref _card, value); }
        public string Course { get => _course; set => SetProperty(ref _course, value); }
        public int CourseOrder { get => _courseOrder; set => SetProperty(ref _courseOrder, value); }
        public Result.ResultStatus? ResultStatus { get => _resultStatus; set => SetProperty(ref _resultStatus, value); }
        /// <summary>
        /// The result time in seconds; ResultTime holds the same time as text.
        /// </summary>
        public int Result { get => _result; set => SetProperty(ref _result, value); }
        public string ResultTime { get => _resultTime; set => SetProperty(ref _resultTime, value); }
        public string StartTime { get => _startTime; set => SetProperty(ref _startTime, value); }
        public int Position { get => _position; set => SetProperty(ref _position, value); }
        public int Diff { get => _diff; set => SetProperty(ref _diff, value); }
        public string TimeDiff { get => _timeDiff; set => SetProperty(ref _timeDiff, value); }
        public bool NoTime { get => _noTime; set => SetProperty(ref _noTime, value); }
        public bool LoanCard { get => _loanCard; set => SetProperty(ref _loanCard, value); }
        public bool NoNameInResults { get => _noNameInResults; set => SetProperty(ref _noNameInResults, value); }
        public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }
        public string PersonIdentifier { get => _personIdentifier; set => SetProperty(ref _personIdentifier, value); }
        public string PaidAmount { get => _paidAmount; set => SetProperty(ref _paidAmount, value); }
        public string RegistrationTime { get => _registrationTime; set => SetProperty(ref _registrationTime, value); }
        public TimeSpan? PersonAddTime { get => _personAddTime; set => SetProperty(ref _personAddTime, value); }
        public Competitor.Type Type { get => _type; set => SetProperty(ref _type, value); }
        public DateTime? SetAsStarted { get => _setAsStarted; set => SetProperty(ref _setAsStarted, value); }
        public DateTime Created { get => _created; set => SetProperty(ref _created, value); }
        public Guid PersonRegisterGuid { get => _personRegisterGuid; set => SetProperty(ref _personRegisterGuid, value); }

        public Person()
        {
        }

        /// <summary>
        /// The competitor's SportId and Updated are not taken over. With status Valid and time 3930
        /// the result text is "1:05:30"; with a null status it is empty even when a time is given.
        /// A start time of 10:05 gives 36300 seconds and so "10:05:00".
        /// </summary>
        public Person(Competitor competitor, string course, Result.ResultStatus? status, int time, int courseOrder = 0)
        {
            _id = competitor.Id;
            _name = competitor.Name;
            _club = competitor.Club;
            _card = competitor.Card;
            _course = course;
            _courseOrder = courseOrder;
            _resultStatus = status;
            _result = time;
            // TimeToString is called with its defaults, so hours are always shown: 2712 seconds
            // become "0:45:12", not "45:12".
            _resultTime = status.HasValue ? TimeHelper.TimeToString(time) : string.Empty;
            // The start time goes through the seconds form of TimeToString, so it is always shown
            // as h:mm:ss; a time of day past 24 hours keeps counting hours instead of wrapping.
            _startTime = competitor.StartTime.HasValue ? TimeHelper.TimeToString((int)competitor.StartTime.Value.TotalSeconds) : string.Empty;
            _noTime = competitor.NoTime;
            _loanCard = competitor.LoanCard;
            _noNameInResults = competitor.NoNameInResults;
            _phoneNumber = competitor.PhoneNumber;
            _personIdentifier = competitor.Identifier;
            _paidAmount = competitor.PaidAmount;
            _registrationTime = competitor.RegistrationTime;
            _personAddTime = competitor.AddTime;
            _type = competitor.CompetitorType;
            _setAsStarted = competitor.SetAsStarted;
            _created = competitor.Created;
        }

        /// <summary>
        /// Copies the person's data; the copy observes no changes.
        /// </summary>
        public Person(Person person)
        {
            // Every field is copied, including place, gap and person register Guid, which the
            // competitor constructor leaves unset.
            _id = person.Id;
            _name = person.Name;
            _club = person.Club;
            _card = person.Card;
            _course = person.Course;
            _courseOrder = person.CourseOrder;
            _resultStatus = person.ResultStatus;
            _result = person.Result;
            _resultTime = person.ResultTime;
            _startTime = person.StartTime;
            _position = person.Position;
            _diff = person.Diff;
            _timeDiff = person.TimeDiff;
            _noTime = person.NoTime;
            _loanCard = person.LoanCard;
            _noNameInResults = person.NoNameInResults;
            _phoneNumber = person.PhoneNumber;
            _personIdentifier = person.PersonIdentifier;
            _paidAmount = person.PaidAmount;
            _registrationTime = person.RegistrationTime;
            _personAddTime = person.PersonAddTime;
            _type = person.Type;
            _setAsStarted = person.SetAsStarted;
            _created = person.Created;
            _personRegisterGuid = person.PersonRegisterGuid;
        }

        /// <summary>
        /// Brings the no-time flag in line with the result status.
        /// </summary>
        public void ResolveStatus()
        {
            // The flag ends up true only for the NoTime status; any other status, or none, clears
            // a no-time flag that came from the competitor. This assignment goes through the
            // property, so SetProperty runs for it, unlike the constructor assignments.
            NoTime = ResultStatus == Common.Model.Result.ResultStatus.NoTime;
        }
    }
}
