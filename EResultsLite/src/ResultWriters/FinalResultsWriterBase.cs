/*
 * Shared helpers for the final-results writers. GetResults turns each course's raw results into
 * Person rows in parallel, hands each course's list to the results calculator and returns the
 * lists keyed by course. Writers then format each course with AppendCourseName, AppendResults and
 * AppendCompetitorCounts. AppendResults filters rows through ShowPersonInResults and builds
 * fixed-width columns from GetName, ResolveTime and ResolveDiff, while ResolveHeader picks the
 * page header from the settings. The calculator is the only state, and it is set once in the
 * constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.Common.Utilities;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters
{
    public abstract class FinalResultsWriterBase
    {
        private readonly IResultsCalculator _resultsCalculator;

        protected FinalResultsWriterBase(IResultsCalculator resultsCalculator)
        {
            _resultsCalculator = resultsCalculator;
        }

        /// <summary>
        /// Courses are processed on parallel threads, so the calculator is called concurrently for
        /// different lists. The dictionary keeps no order, so callers sort its keys by OrderNumber.
        /// If two entries of courses are equal as keys, TryAdd keeps whichever list is added first
        /// and drops the other.
        /// </summary>
        protected ConcurrentDictionary<Course, List<Person>> GetResults(IEnumerable<Course> courses)
        {
            var courseResults = new ConcurrentDictionary<Course, List<Person>>();

            Parallel.ForEach(courses, (course) =>
            {
                // Each Person carries the course name and order number as well as the competitor
                // and result data, so later formatting needs only the list.
                var results = course.Results.Select(r => new Person(r.Competitor, course.Name, r.Result.Status, r.Result.Time, course.OrderNumber)).ToList();
                // The list is given to the calculator before it is stored, so the stored rows are
                // the ones the calculator processed.
                _resultsCalculator.CalculateResults(results);
                courseResults.TryAdd(course, results);
            });

            return courseResults;
        }

        protected string ResolveHeader(string headerSettingsText, Competition competition)
        {
            // Only an exact match with the template resource text builds a header; any other
            // setting, including an empty one, is printed as given. For example, name "Cup" and
            // location "Park" give "Cup <date> - Park", and a blank location leaves out the " - "
            // part.
            if (headerSettingsText == Resources.Menu_ResultsHeaderTemplate)
            {
                var header = competition.Name + " " + competition.Date;
                if (!string.IsNullOrWhiteSpace(competition.Location))
                {
                    header += " - " + competition.Location;
                }

                return header;
            }
            else
            {
                return headerSettingsText;
            }
        }

        /// <summary>
        /// Each shown row is the position right-aligned in 5 characters, a space, and the name
        /// left-aligned in 30. The club follows in 30 when IncludeClubInformation is the AppendIf
        /// condition, then the time and the difference, each right-aligned in 10. Names longer than
        /// 30 characters are not cut and push the later columns right.
        /// </summary>
        protected virtual void AppendResults(StringBuilder resultText, List<Person> courseResults, ResultWriteSettings settings)
        {
            var resultsToShow = courseResults.Where(p => ShowPersonInResults(p, settings));

            const int personNameColumnWidth = 30;

            foreach (var person in resultsToShow)
            {
                // A position of 99999 is passed to FormatPosition as 0 instead.
                var position = person.Position == 99999 ? 0 : person.Position;
                
                resultText.Append($"{Utilities.FormatPosition(position),5}").Append(" ")
                    .Append($"{GetName(person, settings),-personNameColumnWidth}")
                    .AppendIf(settings.IncludeClubInformation, $"{person.Club,-personNameColumnWidth}")
                    .Append($"{ResolveTime(person, false),10}")
                    .Append($"{ResolveDiff(person),10}")
                    .AppendLine();
            }
        }

        /// <summary>
        /// Valid, disqualified and not-finished rows are always shown, and no-time rows only when
        /// IncludeNoTime is set. Not-started rows, any other status and a missing status are
        /// hidden.
        /// </summary>
        private static bool ShowPersonInResults(Person person, ResultWriteSettings settings)
        {
            if (person.ResultStatus.HasValue)
            {
                switch (person.ResultStatus.Value)
                {
                    case Result.ResultStatus.Valid:
                    case Result.ResultStatus.Disqualified:
                    case Result.ResultStatus.DidNotFinish:
                        return true;
                    case Result.ResultStatus.NoTime:
                        return settings.IncludeNoTime;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        protected string GetName(Person person, ResultWriteSettings settings)
        {
            // NoNameInResults takes precedence over the FirstNameFirst setting, so a hidden name
            // is never reordered.
            if (person.NoNameInResults)
            {
                return Resources.NoNameResult;
            }
            else if (settings.FirstNameFirst)
            {
                return Utilities.FirstNameFirst(person.Name);
            }
            else
            {
                return person.Name;
            }
        }

        /// <summary>
        /// Writes "(started N, dnf N, dsq N)" with either the short or the full resource labels.
        /// Started counts every row whose status is not DidNotStart, so rows with no status count
        /// as started.
        /// </summary>
        protected void AppendCompetitorCounts(StringBuilder resultText, List<Person> results, bool shortTexts)
        {
            if (shortTexts)
            {
                resultText.Append("(").Append(
                        $"{Resources.StartedShort} {(results.Count(p => p.ResultStatus != Result.ResultStatus.DidNotStart))}, ")
                    .Append(
                        $"{Resources.ResultStatusDnfShort} {results.Count(p => p.ResultStatus == Result.ResultStatus.DidNotFinish)}, ")
                    .Append(
                        $"{Resources.ResultStatusDisqualifiedShort} {results.Count(p => p.ResultStatus == Result.ResultStatus.Disqualified)}")
                    .Append(")");
            }
            else
            {
                resultText.Append("(").Append(
                        $"{Resources.Started}: {(results.Count(p => p.ResultStatus != Result.ResultStatus.DidNotStart))}, ")
                    .Append(
                        $"{Resources.ResultStatusDnf}: {results.Count(p => p.ResultStatus == Result.ResultStatus.DidNotFinish)}, ")
                    .Append(
                        $"{Resources.ResultStatusDisqualified}: {results.Count(p => p.ResultStatus == Result.ResultStatus.Disqualified)}")
                    .Append(")");
            }
        }

        /// <summary>
        /// press selects the press form, in which a valid time is formatted from the raw Result
        /// with "." as the separator; otherwise the precomputed ResultTime string is used. Other
        /// statuses map to short labels, a missing status gives an empty string, and an unlisted
        /// enum value throws.
        /// </summary>
        protected string ResolveTime(Person person, bool press)
        {
            if (!person.ResultStatus.HasValue)
            {
                return string.Empty;
            }

            switch (person.ResultStatus.Value)
            {
                case Result.ResultStatus.Valid:
                    if (press)
                    {
                        return TimeHelper.TimeToString(person.Result, false, ".");
                    }
                    else
                    {
                        return person.ResultTime;
                    }
                case Result.ResultStatus.Disqualified:
                    return Resources.ResultStatusDisqualifiedShort;
                case Result.ResultStatus.DidNotFinish:
                    return Resources.ResultStatusDnfShort;
                case Result.ResultStatus.DidNotStart:
                    return Resources.ResultStatusDnsShort;
                case Result.ResultStatus.NoTime:
                    return Resources.ResultStatusNoTimeShort;
                default:
                    throw new ArgumentException("invalid result status");
            }
        }

        /// <summary>
        /// The time difference is shown only for valid results; every other status, or none, gives
        /// an empty column.
        /// </summary>
        protected string ResolveDiff(Person person)
        {
            if (person.ResultStatus.HasValue && person.ResultStatus.Value == Result.ResultStatus.Valid)
            {
                return person.TimeDiff;
            }

            return string.Empty;
        }

        protected virtual void AppendCourseName(StringBuilder builder, Course course)
        {
            // A length of 0 or less leaves out the "km" suffix; for example, "Long" with length 8
            // becomes "Long 8km".
            builder.Append(course.Name);

            if (course.Length > 0)
            {
                builder.Append($" {course.Length}km");
            }
        }
    }
}
