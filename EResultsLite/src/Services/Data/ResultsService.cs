/*
 * Implements the result operations on top of the workplace store. A lookup by person id scans the
 * courses from IWorkplaceService for the one course holding that person's result. Each change
 * builds a new Result that copies the stored fields except the one being changed, then writes it
 * back. Result times and statuses come from a card reader that ResultReaderFactory picks by card
 * type or stored result type; for a stored result, the reader is fed card data rebuilt from the
 * saved punches. Creating and moving results runs inside a transaction from ITransactionService,
 * which is committed at the end or rolled back on an exception. Positions come from the results
 * calculator, which works on a whole course's persons at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using EResults.CardDataManagement.Model;
using EResults.CardDataManagement.ResultReaders;
using EResults.UtilityClasses;

using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Mapping;
using EResultsLite.PluginInterfaces;
using EResultsLite.Services.Calculation;
using EResultsLite.Services.Interfaces;

using Course = EResultsLite.Common.Model.Course;
using Punch = EResultsLite.Common.Model.Punch;
using CardData = EResults.CardDataManagement.Model.CardData;

namespace EResultsLite.Services.Data
{
    public class ResultsService
        : IResultsService
    {
        /// <summary>
        /// This is the store of courses and their results; every result read and write in this
        /// class goes through it.
        /// </summary>
        private readonly IWorkplaceService _workplaceService;
        private readonly IResultsCalculator _resultsCalculator;
        private readonly ICoursesService _coursesService;
        private readonly IPersonService _personService;
        private readonly ISplitTimesCalculator _splitTimesCalculator;
        /// <summary>
        /// NewResultAsync and MoveResultToCourseAsync wrap their steps in a transaction from this
        /// service, and RecalculateResultAsync calls Commit on it.
        /// </summary>
        private readonly ITransactionService _transactionService;


        public ResultsService(IWorkplaceService workplaceService,
            IResultsCalculator resultsCalculator,
            ICoursesService coursesService,
            IPersonService personService,
            ISplitTimesCalculator splitTimesCalculator,
            ITransactionService transactionService)
        {
            _workplaceService = workplaceService;
            _resultsCalculator = resultsCalculator;
            _coursesService = coursesService;
            _personService = personService;
            _splitTimesCalculator = splitTimesCalculator;
            _transactionService = transactionService;
        }

        public int GetResultsCount()
        {
            // Only each course's Results list is counted, so competitors without a result are left
            // out.
            return _workplaceService.GetCourses()
                .SelectMany(c => c.Results)
                .Count();
        }

        public async Task<IEnumerable<Person>> LoadResultsAsync()
        {
            // A ConcurrentBag is used because Parallel.ForEach adds to it from several threads;
            // the bag keeps no order, so callers get persons in no particular course or position
            // order.
            ConcurrentBag<Person> results = new ConcurrentBag<Person>();

            await Task.Run(() =>
            {
                // Each course is calculated separately, because positions only compare competitors
                // within one course.
                Parallel.ForEach(_workplaceService.GetCourses(), course => CalculateResult(course.Results, course).ForEach(results.Add));
            });

            // Once all courses are calculated, NoTime persons get their time, time difference and
            // diff cleared, whatever values the calculation gave them.
            foreach (Person person in results.Where(p => p.ResultStatus == Result.ResultStatus.NoTime))
            {
                person.ResultTime = null;
                person.TimeDiff = null;
                person.Diff = 0;
            }

            return results;
        }

        public void UpdateResult(Person result)
        {
            // The person is turned into a Competitor through CreateCompetitor, which also parses
            // the start time text, and then passed to the store.
            _workplaceService.UpdateResult(CreateCompetitor(result));
        }

        public void UpdateResultTime(Guid personId, string resultTime)
        {
            // A null return means the text could not be read as a time, so the method throws
            // before any lookup.
            int? resultTimeValue = TimeHelper.ToResultTime(resultTime);
            if (!resultTimeValue.HasValue)
            {
                throw new ArgumentException("invalid result time " + resultTime);
            }

            // Single throws if no stored result, or more than one, has this id.
            CourseResult result = _workplaceService.GetCourses()
                .SelectMany(c => c.Results)
                .Single(r => r.Competitor.Id == personId);

            // Only the time is replaced; status, read time, punches, raw content and type are
            // copied from the stored result.
            Result updatedResult = new Result(result.Result.Status,
                result.Result.CardReadTime,
                resultTimeValue.Value,
                result.Result.Punches,
                result.Result.CardContent,
                result.Result.Type);

            _workplaceService.UpdateResult(personId, updatedResult);
        }

        public void UpdateStartTime(Person person)
        {
            // Both Single lookups throw unless exactly one course holds a result for this person.
            Course course = _workplaceService.GetCourses().Single(c => c.Results.Any(r => r.Competitor.Id == person.Id));

            CourseResult result = _workplaceService.GetCourses()
                .SelectMany(c => c.Results)
                .Single(r => r.Competitor.Id == person.Id);

            // The stored punches, read time and reader type are turned back into card data so that
            // the time can be worked out again from the new start time. A result without a card
            // (type None or Manual) has no reader type.
            CardData data = new CardData
            {
                CardReadTime = result.Result.CardReadTime,
                CardType = result.Result.Type == Result.ResultType.None || result.Result.Type == Result.ResultType.Manual
                    ? (EResults.CardDataManagement.DataParser.CardReaderType?)null
                    : CardTypeMapper.ResultTypeToReaderType(result.Result.Type),
                Punches = result.Result.Punches.Select(p => new EResults.CardDataManagement.Model.Punch
                {
                    Code = p.PunchCode,
                    Time = p.Time
                })
                .ToList()
            };

            // This passes the person's new start time text; when it is blank, GetResultTimeSeconds
            // calls the reader overload that takes no start time. A result without a reader type
            // keeps its stored time.
            int resultTime = data.CardType.HasValue ? GetResultTimeSeconds(data, new DTO.Course(course), person.StartTime) : result.Result.Time;
            Competitor competitor = CreateCompetitor(person);
            Result updatedResult = new Result(result.Result.Status,
                result.Result.CardReadTime,
                resultTime,
                result.Result.Punches,
                result.Result.CardContent,
                result.Result.Type);

            // The competitor and the result are written as one CourseResult, so the new start time
            // and the time derived from it are stored together.
            _workplaceService.UpdateResult(new CourseResult(competitor, updatedResult));
        }

        public string GetResultTime(CardData data, DTO.Course course, string startTime)
        {
            int resultTimeSeconds = GetResultTimeSeconds(data, course, startTime);
            // The seconds come from GetResultTimeSeconds, so card data without a card type is
            // formatted from 0.
            return TimeHelper.TimeToString(resultTimeSeconds, false);
        }

        public async Task DeleteResultAsync(Person selectedResult)
        {
            await Task.Run(() =>
            {
                // The delete runs on a pool thread so that the calling thread is not blocked while
                // the store works.
                _workplaceService.DeleteResult(selectedResult.Id);
            });
        }

        public async Task<bool> RecalculateResultAsync(Person person)
        {
            return await Task.Run(() =>
            {
                Course course = _workplaceService.GetCourses().Single(c => c.Results.Any(r => r.Competitor.Id == person.Id));
                CourseResult result = course.Results.Single(r => r.Competitor.Id == person.Id);
                // Manual results and results without punches are left unchanged and reported as
                // false, because there is no card data to read again.
                if (result.Result.Type == Result.ResultType.Manual
                    || !result.Result.Punches.Any())
                {
                    return false;
                }

                // The saved punches are read against the competitor's current course.
                // CorrectPunches alone picks Valid or MissingPunch, so any earlier status such as
                // DidNotFinish is replaced.
                ResultData resultData = GetCompetitorResultInformation(person.Id, course);

                Result updatedResult = new Result(resultData.CorrectPunches ? Result.ResultStatus.Valid : Result.ResultStatus.MissingPunch,
                    result.Result.CardReadTime,
                    resultData.ResultTime,
                    result.Result.Punches,
                    result.Result.CardContent,
                    result.Result.Type);

                _workplaceService.UpdateResult(person.Id, updatedResult);
                _transactionService.Commit();

                return true;
            });
        }

        public async Task MoveResultToCourseAsync(Person person, string courseName, bool resolveNewStatus)
        {
            await Task.Run(() =>
            {
                // The move and the status update share one transaction, so a failure in either
                // rolls back both before the exception is rethrown.
                using (_transactionService.BeginTransaction())
                {
                    try
                    {
                        _workplaceService.MoveResultToCourse(person.Id, courseName);

                        if (resolveNewStatus)
                        {
                            // The course is looked up again after the move, so the punches are
                            // checked against the target course's controls.
                            Course course = _workplaceService.GetCourses().Single(c => c.Results.Any(r => r.Competitor.Id == person.Id));
                            CourseResult result = course.Results.Single(r => r.Competitor.Id == person.Id);

                            ResultData resultData = GetCompetitorResultInformation(person.Id, course);

                            Result updatedResult = new Result(resultData.CorrectPunches ? Result.ResultStatus.Valid : Result.ResultStatus.MissingPunch,
                                result.Result.CardReadTime,
                                resultData.ResultTime,
                                result.Result.Punches,
                                result.Result.CardContent,
                                result.Result.Type);

                            _workplaceService.UpdateResult(person.Id, updatedResult);
                        }

                        _transactionService.Commit();
                    }
                    catch
                    {
                        _transactionService.Rollback();
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// This method should only be used by the import service - everything else uses the NewResultAsync overload with a status
        /// </summary>
        /// <param name="cardData">The card data.</param>
        /// <param name="competitor">The competitor.</param>
        /// <param name="course">The course.</param>
        /// <returns></returns>
        public async Task<bool> NewResultAsync(CardData cardData, Person competitor, DTO.Course course)
        {
            // Every failure below, including the argument checks, is caught, rolled back and
            // returned as false instead of thrown.
            using (_transactionService.BeginTransaction())
            {
                try
                {
                    await Task.Delay(1); // satisfy the compiler with a lie

                    if (cardData == null)
                    {
                        throw new Exception("card data is required with this method");
                    }

                    if (course.NewCourse)
                    {
                        throw new Exception("must not create new course with this method");
                    }

                    if (competitor.Id == Guid.Empty)
                    {
                        throw new Exception("cannot create new persons with this method");
                    }

                    // Only persons with no result yet are accepted; a person who already has a
                    // status must go through the other overload.
                    if (competitor.ResultStatus.HasValue)
                    {
                        throw new Exception("this method should not be used when person already has a result");
                    }

                    // The status starts as NoTime or Valid from the competitor's flag. A person on
                    // a different course is moved and keeps that starting status. Only a timed
                    // person already on this course has the punches checked, which gives Valid or
                    // MissingPunch.
                    Result.ResultStatus resultStatus = competitor.NoTime ? Result.ResultStatus.NoTime : Result.ResultStatus.Valid;
                    if (!competitor.Course.Equals(course.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _personService.MovePersonToCourse(competitor, course);
                    }
                    else if (!competitor.NoTime)
                    {
                        resultStatus = ResolveResultStatus(cardData, course);
                    }

                    // The time is worked out against the course argument, using the competitor's
                    // start time when it is set.
                    int resultTimeInSeconds = GetResultTimeSeconds(cardData, course, competitor.StartTime);

                    // Card punch codes are stored as strings. The card type is mapped to a result
                    // type so that a later recalculation can pick the matching reader.
                    _workplaceService.NewResult(competitor.Id,
                        new Result(resultStatus,
                        cardData.CardReadTime,
                        resultTimeInSeconds,
                        cardData.Punches.Select(p => new EResultsLite.Common.Model.Punch(p.Code.ToString(), p.Time)),
                        cardData.RawCardData,
                        CardTypeMapper.CardReaderTypeToResultType(cardData.CardType)));
                    _transactionService.Commit();
                    return true;
                }
                catch
                {
                    _transactionService.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates the result asynchronous. If the string that is returned is empty there is no error.
        /// </summary>
        /// <param name="cardData">The card data.</param>
        /// <param name="competitor">The competitor.</param>
        /// <param name="course">The course.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        public async Task<string> NewResultAsync(CardData cardData, Person competitor, DTO.Course course,
            Result.ResultStatus status, string startTime, bool useCompetitorResultTime, Guid? copyResultsFromPersonId)
        {
            using (_transactionService.BeginTransaction())
            {
                try
                {
                    if (cardData == null)
                    {
                        // Without card data, an empty card stamped with the current time is used.
                        // It has no card type and no punches, so GetResultTimeSeconds gives 0.
                        cardData = CreateEmptyCardData();
                    }

                    // The start time is set before validation so that the validator sees it, and
                    // it is put back if validation fails, leaving the caller's object as it was.
                    string oldStartTime = competitor.StartTime;
                    competitor.StartTime = startTime;
                    string errMsg = _personService.Validate(competitor, useCompetitorResultTime);
                    if (!string.IsNullOrWhiteSpace(errMsg))
                    {
                        competitor.StartTime = oldStartTime;
                        // A non-empty string is the validator's message; nothing has been written
                        // to the store at this point.
                        return errMsg;
                    }

                    // A NoTime status also sets the person's flag, so the flag and the status
                    // agree when the person is saved below.
                    if (status == Result.ResultStatus.NoTime)
                    {
                        competitor.NoTime = true;
                    }

                    DTO.Course actualCourse = course;
                    if (course.NewCourse)
                    {
                        // A new course is built from the card's punches, and its name is used from
                        // here on.
                        actualCourse = _coursesService.CreateNewCourse(cardData.Punches);
                    }

                    // An empty id marks a person who is not stored yet; they are added straight
                    // into the chosen course, so no move is needed.
                    if (competitor.Id == Guid.Empty)
                    {
                        competitor.Course = actualCourse.Name;
                        await _personService.AddPersonToCourseAsync(competitor, actualCourse);
                    }
                    else
                    {
                        // An existing person who has a result has their competitor fields written
                        // through UpdateResult; a person without a result is updated as a plain
                        // person.
                        if (competitor.ResultStatus.HasValue)
                        {
                            UpdateResult(competitor);
                        }
                        else
                        {
                            _personService.UpdatePerson(competitor);
                        }

                        // The move happens after the update, and only when the stored course name
                        // differs from the chosen one, compared without regard to case.
                        if (!competitor.Course.Equals(actualCourse.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _personService.MovePersonToCourse(competitor, actualCourse);
                        }
                    }

                    // With useCompetitorResultTime, the typed result time is parsed, and .Value
                    // throws if it can't be read. Otherwise the time is read from the card with
                    // the course argument, so a new course is timed by the reader without course
                    // controls.
                    int resultTimeInSeconds = useCompetitorResultTime
                        ? TimeHelper.ToResultTime(competitor.ResultTime).Value
                        : GetResultTimeSeconds(cardData, course, competitor.StartTime);

                    Result newResult = new Result(status,
                    cardData.CardReadTime,
                    resultTimeInSeconds,
                    cardData.Punches.Select(p => new EResultsLite.Common.Model.Punch(p.Code.ToString(), p.Time)),
                    cardData.RawCardData,
                    CardTypeMapper.CardReaderTypeToResultType(cardData.CardType));

                    // Copying replaces the whole new result, status and time included, with the
                    // other person's stored result. An unknown id keeps the result built from the
                    // card.
                    if (copyResultsFromPersonId.HasValue)
                    {
                        CourseResult otherResult = GetPersonResult(copyResultsFromPersonId.Value);
                        if (otherResult != null)
                        {
                            newResult = otherResult.Result;
                        }
                    }
                    _workplaceService.NewResult(competitor.Id, newResult);
                    _transactionService.Commit();

                    return string.Empty;
                }
                catch
                {
                    // Unlike the import overload, this one rolls back and then rethrows the
                    // exception.
                    _transactionService.Rollback();
                    throw;
                }
            }
        }

        public void UpdateStatus(Guid personId, Result.ResultStatus status)
        {
            CourseResult result = _workplaceService.GetCourses()
                .SelectMany(c => c.Results)
                .Single(r => r.Competitor.Id == personId);

            // Only the status changes; the time, punches and other fields are carried over.
            Result updatedResult = new Result(status,
                result.Result.CardReadTime,
                result.Result.Time,
                result.Result.Punches,
                result.Result.CardContent,
                result.Result.Type);

            // This keeps the competitor's NoTime flag in step with the status. For example, going
            // from NoTime to Valid rebuilds the competitor with the flag set to false and saves it
            // together with the result; when the flag does not change, only the result is written.
            if ((result.Competitor.NoTime && status != Result.ResultStatus.NoTime) || (!result.Competitor.NoTime && status == Result.ResultStatus.NoTime))
            { 
                CourseResult cr = new CourseResult(new Competitor(result.Competitor.Id,
                    result.Competitor.Name,
                    result.Competitor.Club,
                    result.Competitor.Card,
                    status == Result.ResultStatus.NoTime,
                    result.Competitor.LoanCard,
                    result.Competitor.NoNameInResults,
                    result.Competitor.PhoneNumber,
                    result.Competitor.Identifier,
                    result.Competitor.PaidAmount,
                    result.Competitor.RegistrationTime,
                    result.Competitor.StartTime,
                    result.Competitor.AddTime,
                    result.Competitor.CompetitorType,
                    result.Competitor.SetAsStarted,
                    result.Competitor.Created,
                    result.Competitor.SportId),
                    updatedResult);
                _workplaceService.UpdateResult(cr);
            }
            else
            {
                _workplaceService.UpdateResult(personId, updatedResult);
            }
        }

        public SplitTimeData GetSplitTimeData(Guid personId)
        {
            // This finds the course that holds the person's result; the split times are worked out
            // against that course's controls.
            Course course = _workplaceService.GetCourses().SingleOrDefault(c => c.Results.Any(r => r.Competitor.Id == personId));
            CourseResult result = course.Results.Single(r => r.Competitor.Id == personId);
            // Control codes are joined with commas, so controls 31, 32 and 33 give "31,32,33".
            return new SplitTimeData
            {
                CourseName = course.Name,
                CourseControls = string.Join(",", course.Controls.Select(c => c.ControlCode)),
                RawCardData = result.Result.CardContent,
                ResultType = result.Result.Type,
                Punches = _splitTimesCalculator.CalculateSplitTimesForCompetitor(personId, course),
            };
        }

        public void UpdatePunches(Guid competitorId, List<Punch> punches)
        {
            Course course = _workplaceService.GetCourses().SingleOrDefault(c => c.Results.Any(r => r.Competitor.Id == competitorId));
            
            // A competitor without a stored result leaves nothing to edit, so the method returns
            // without a change.
            if (course == null)
            {
                return;
            }

            CourseResult result = course.Results.Single(r => r.Competitor.Id == competitorId);
            // This is the offset from zero to the competitor's start, worked out by
            // SplitTimesCalculator. It is added once, to the second punch only, and then reset to
            // 0.
            int timeOffset = EResultsLite.Services.Calculation.SplitTimesCalculator.CalculateFromZeroToStartTime(result, course);

            List<Punch> correctedPunches  = new List<Punch>();
            // Each punch after the first gets the previous running time added. For example, with
            // an offset of 60 and input times 100, 50 and 40, the stored times become 100, then
            // 100+50+60=210, then 210+40=250.
            for (int i = 0; i < punches.Count; i++)
            {
                if(i == 0)
                {
                    correctedPunches.Add(punches[i]);
                }
                else
                {
                    Punch curPunch = punches[i];
                    Punch prevPunch = correctedPunches[i-1];
                    correctedPunches.Add(new Punch(curPunch.PunchCode, 
                        prevPunch.Time + curPunch.Time 
                        + timeOffset));
                    timeOffset = 0;
                }
            }

            EResultsLite.Common.Model.Result oldResult = result.Result;

            // Codes are compared with surrounding spaces trimmed; SingleOrDefault throws if the
            // stored punches contain more than one punch with code 250.
            Punch finishPunch = oldResult.Punches.SingleOrDefault(p => p.PunchCode.Trim() == "250");
            // If the edited list has no punch with code 250, the stored one is appended, so it is
            // kept through the edit.
            if (!correctedPunches.Any(p => p.PunchCode.Trim() == "250") && finishPunch != null)
            {
                correctedPunches.Add(finishPunch);
            }

            // Status and time are kept as they were, because a punch edit does not recalculate
            // them; RecalculateResultAsync does that.
            EResultsLite.Common.Model.Result updatedResult = new EResultsLite.Common.Model.Result(oldResult.Status, 
                oldResult.CardReadTime, 
                oldResult.Time, 
                correctedPunches, 
                oldResult.CardContent,
                oldResult.Type);

            _workplaceService.UpdateResult(competitorId, updatedResult);
        }

        /// <summary>
        /// Gets the competitors result.
        /// Can be rather slow since it has one order of magnitude linear time for each
        /// course in the database so avoid use during competitions
        /// </summary>
        /// <param name="personId">The person identifier.</param>
        /// <returns></returns>
        public CourseResult GetPersonResult(Guid personId)
        {
            // SingleOrDefault throws if the person is found in more than one course; when no
            // course holds them, null is returned.
            Course course = _workplaceService.GetCourses().SingleOrDefault(c => c.Results.Any(r => r.Competitor.Id == personId));
            if (course == null)
            {
                return null;
            }
            return course.Results.Single(r => r.Competitor.Id == personId);
        }

        public PluginInterfaces.Results GetResult(Guid personId)
        {
            Course course = _workplaceService.GetCourses().SingleOrDefault(c => c.Results.Any(r => r.Competitor.Id == personId));
            if (course == null)
            {
                return null;
            }

            CourseResult result = course.Results.Single(r => r.Competitor.Id == personId);
            // The whole course is calculated again to get this person's position; 0 is used when
            // no position is found.
            Person person = CalculateResult(course.Results, course).SingleOrDefault(p => p.Id == personId);

            // The split lambda captures previousTime and updates it for each punch. ToList runs
            // the lambda once, in punch order, so each split is the gap since the previous punch.
            // For example, punches at 120 and 300 seconds give splits of 120 and 180 with totals
            // of 120 and 300.
            int previousTime = 0;
            PluginInterfaces.Results results = new PluginInterfaces.Results
            {
                Card = result.Competitor.Card,
                Club = result.Competitor.Club,
                Name = result.Competitor.Name,
                Position = person?.Position ?? 0,
                RawCardData = result.Result.CardContent,
                ResultTime = TimeSpan.FromSeconds(result.Result.Time),
                StartTime = result.Competitor.StartTime,
                Status = ResolvePluginStatus(result.Result.Status),
                CardReadTime = result.Result.CardReadTime,
                FinishedCount = course.Results.Count,
                OpenCount = course.Competitors.Count,
                Course = course.Name,
                SplitTimes = result.Result.Punches.Select(p =>
                    {
                        Split split = new Split();
                        split.Punch = p.PunchCode;
                        split.SplitTime = TimeSpan.FromSeconds(p.Time - previousTime);
                        split.TotalTime = TimeSpan.FromSeconds(p.Time);
                        previousTime = p.Time;
                        return split;
                    })
                    .ToList()
            };

            return results;
        }

        private static ResultData GetCompetitorResultInformation(Guid competitorId, Course course)
        {
            // Single throws unless exactly one result in this course has the id.
            CourseResult cr = course.Results.Single(r => r.Competitor.Id == competitorId);

            if (cr.Result.Type == Result.ResultType.Manual)
            {
                // Manual results are not read from card data; a default ResultData is returned in
                // their place.
                return new ResultData();
            }

            CardData cardData = new CardData
            {
                CardNo = cr.Competitor.Card,
                CardReadTime = cr.Result.CardReadTime,
                Punches = cr.Result.Punches.Select(p => new EResults.CardDataManagement.Model.Punch
                {
                    Code = p.PunchCode,
                    Time = p.Time
                })
                .ToList()
            };

            // The reader is chosen by mapping the stored result type back to a reader type. A
            // start time, when one is set, is passed as text so that the reader measures from it.
            IResultReader reader = ResultReaderFactory.Create(CardTypeMapper.ResultTypeToReaderType(cr.Result.Type));
            return cr.Competitor.StartTime == null
                ? reader.Read(cardData, course)
                : reader.Read(cardData, course, TimeHelper.TimeToString(cr.Competitor.StartTime));
        }

        private static CardData CreateEmptyCardData()
        {
            return new CardData
            {
                CardReadTime = DateTime.Now
            };
        }

        private static Status ResolvePluginStatus(Result.ResultStatus status)
        {
            // Stored statuses are mapped to the plugin Status enum; any status not listed here
            // throws ArgumentException.
            switch (status)
            {
                case Result.ResultStatus.Valid:
                    return Status.Ok;
                case Result.ResultStatus.MissingPunch:
                    return Status.Disq;
                case Result.ResultStatus.DidNotFinish:
                    return Status.Dnf;
                case Result.ResultStatus.DidNotStart:
                    return Status.Dns;
                case Result.ResultStatus.NoTime:
                    return Status.NoTime;
                default:
                    throw new ArgumentException("invalid status");
            }
        }

        /// <summary>
        /// Calculates the result.
        /// </summary>
        /// <param name="finishedCompetitors">The finished competitors.</param>
        /// <param name="course">The course that finishedCompetitors belong to.</param>
        /// <returns>The persons of the course with their calculated results</returns>
        private List<Person> CalculateResult(ImmutableList<CourseResult> finishedCompetitors, Course course)
        {
            List<Person> persons = new List<Person>();
            // One Person is made for each stored result and carries the course order number. The
            // calculator then works on this same list in place, and these objects are returned.
            finishedCompetitors.ForEach(c => persons.Add(new Person(c.Competitor, course.Name, c.Result.Status, c.Result.Time, course.OrderNumber)));

            _resultsCalculator.CalculateResults(persons);
            return persons;
        }

        private static Competitor CreateCompetitor(Person person)
        {
            // The start time text is converted with TimeHelper.ToTimeOrNull; every other field is
            // copied as it is.
            return new Competitor(person.Id, person.Name, person.Club, person.Card, person.NoTime, person.LoanCard, person.NoNameInResults, 
                person.PhoneNumber, person.PersonIdentifier, person.PaidAmount, person.RegistrationTime, TimeHelper.ToTimeOrNull(person.StartTime), person.PersonAddTime, 
                person.Type, person.SetAsStarted, person.Created);
        }

        private int GetResultTimeSeconds(CardData data, DTO.Course course, string startTime)
        {
            // Card data without a card type has no reader, so the time is 0 seconds.
            if (!data.CardType.HasValue)
            {
                return 0;
            }

            IResultReader reader = ResultReaderFactory.Create(data.CardType.Value);
            int resultTime;
            // A new course has no stored controls yet, so the reader times the card without a
            // course; otherwise the stored course is fetched by name. In both branches, a blank
            // start time calls the overload that takes none.
            if (course.NewCourse)
            {
                resultTime = string.IsNullOrWhiteSpace(startTime) ? reader.CalculateResultTime(data) : reader.CalculateResultTime(data, startTime);
            }
            else
            {
                Course actualCourse = _coursesService.GetCourse(course.Name);

                resultTime = string.IsNullOrWhiteSpace(startTime)
                    ? reader.CalculateResultTime(data, actualCourse)
                    : reader.CalculateResultTime(data, actualCourse, startTime);
            }

            return resultTime;
        }

        private Result.ResultStatus ResolveResultStatus(CardData cardData, DTO.Course course)
        {
            // Without a card type, no reader can check the punches, so the status falls back to
            // NoTime.
            if (!cardData.CardType.HasValue)
            {
                return Result.ResultStatus.NoTime;
            }

            IResultReader reader = ResultReaderFactory.Create(cardData.CardType.Value);
            ResultData data = reader.Read(cardData, _coursesService.GetCourse(course.Name));

            return data.CorrectPunches ? Result.ResultStatus.Valid : Result.ResultStatus.MissingPunch;
        }
    }
}
