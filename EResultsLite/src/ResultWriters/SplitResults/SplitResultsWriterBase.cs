/*
 * Shared layout for the split-time writers. GetResults asks the split-times calculator for each
 * course's lines in parallel. AppendHeaderRow and AppendResults then lay the lines out in
 * fixed-width columns: a 5-character position, a space, a 25-character name, and an 11-character
 * column for each control plus one for the result. Derived writers decide only the markup around
 * rows and positions, through the four abstract hooks that AppendResults and
 * AppendResultControlColumn call. The _evenRow flag is the only mutable state, and it carries on
 * across courses and across calls on the same instance.
 */
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.SplitResults
{
    public abstract class SplitResultsWriterBase
    {
        protected const int PositionColumnWidth = 5;
        protected const int PersonNameColumnWidth = 25;
        protected const int ControlColumnWidth = 11;

        private readonly ISplitTimesCalculator _splitTimesCalculator;
        /// <summary>
        /// Toggled before each shown runner, so the first runner a new instance writes is even and
        /// the striping continues unbroken from one course to the next.
        /// </summary>
        private bool _evenRow;

        protected SplitResultsWriterBase(ISplitTimesCalculator splitTimesCalculator)
        {
            _splitTimesCalculator = splitTimesCalculator;
        }

        protected ConcurrentDictionary<Course, List<SplitResultLine>> GetResults(IEnumerable<Course> courses)
        {
            var courseResults = new ConcurrentDictionary<Course, List<SplitResultLine>>();

            // Runs the calculator concurrently for different courses. The dictionary keeps no
            // order, and for equal course keys only the first list added is kept.
            Parallel.ForEach(courses, course =>
            {
                var results = _splitTimesCalculator.CalculateSplitTimesForCourse(course);
                courseResults.TryAdd(course, results.ToList());
            });

            return courseResults;
        }

        /// <summary>
        /// Each runner takes two lines. The first holds the position, the name, the cumulative
        /// position and time at each control, and the result. The second holds an empty name
        /// column, the position and time of each leg alone, and an empty result column. RowStart
        /// and RowEnd wrap both lines together.
        /// </summary>
        protected void AppendResults(StringBuilder resultText, List<SplitResultLine> courseResults)
        {
            var resultsToShow = courseResults.Where(ShowPersonInResults);

            foreach (var result in resultsToShow)
            {
                _evenRow = !_evenRow;
                RowStart(resultText, _evenRow);

                AppendNameColumn(resultText, result.Person.Position, GetName(result.Person));

                foreach (var splitResult in result.SplitResults)
                {
                    AppendResultControlColumn(resultText,
                        FormatResult(splitResult.TotalPosition, splitResult.TotalTime), splitResult.TotalPosition);
                }

                AppendControlColumn(resultText, ResolveTime(result.Person));
                resultText.AppendLine();

                AppendEmptyNameColumn(resultText);

                foreach (var splitResult in result.SplitResults)
                {
                    AppendResultControlColumn(resultText,
                        FormatResult(splitResult.SplitPosition, splitResult.SplitTime), splitResult.SplitPosition);
                }

                AppendControlColumn(resultText, string.Empty);
                resultText.AppendLine();

                RowEnd(resultText);
            }
        }

        /// <summary>
        /// Same rule as the final-results header: only the exact template resource text is replaced
        /// by the name, the date and an optional " - location"; any other text is used verbatim.
        /// </summary>
        protected string ResolveHeader(string headerSettingsText, Competition competition)
        {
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
        /// Unlike final results, there is no no-time option. Only valid, disqualified and
        /// not-finished runners are shown, and a missing status hides the runner.
        /// </summary>
        protected static bool ShowPersonInResults(SplitResultLine result)
        {
            if (result.Person.ResultStatus.HasValue)
            {
                switch (result.Person.ResultStatus.Value)
                {
                    case Result.ResultStatus.Valid:
                    case Result.ResultStatus.Disqualified:
                    case Result.ResultStatus.DidNotFinish:
                        return true;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        private static Func<SplitResultLine, bool> ShowPersonInResults()
        {
            return p =>
            {
                if (p.Person.ResultStatus.HasValue)
                {
                    switch (p.Person.ResultStatus.Value)
                    {
                        case Result.ResultStatus.Valid:
                        case Result.ResultStatus.Disqualified:
                        case Result.ResultStatus.DidNotFinish:
                            return true;
                        default:
                            return false;
                    }
                }
                else
                {
                    return false;
                }
            };
        }

        /// <summary>
        /// Virtual so that the HTML writer can pad and encode the name; the CSV writer uses this
        /// plain form. NoNameInResults replaces the name with the resource text.
        /// </summary>
        protected virtual string GetName(Person person)
        {
            if (person.NoNameInResults)
            {
                return Resources.NoNameResult;
            }
            return person.Name;
        }

        /// <summary>
        /// Same mapping as the non-press final-results time: the precomputed ResultTime for valid
        /// results, short labels for the other statuses, empty for none, and an exception for an
        /// unlisted value.
        /// </summary>
        protected string ResolveTime(Person person)
        {
            if (!person.ResultStatus.HasValue)
            {
                return string.Empty;
            }

            switch (person.ResultStatus.Value)
            {
                case Result.ResultStatus.Valid:
                    return person.ResultTime;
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
        /// A time of zero or less gives an empty cell. Otherwise the cell is the position, a dash
        /// and the result of GetTime(time, 1000, false).
        /// </summary>
        protected string FormatResult(int position, int time)
        {
            if (time <= 0)
            {
                return string.Empty;
            }

            return $"{position}-{Utilities.GetTime(time, 1000, false)}";
        }

        protected virtual void AppendCourseName(StringBuilder builder, Course course)
        {
            builder.Append(course.Name);

            if (course.Length > 0)
            {
                builder.Append($" {course.Length}km");
            }

            // Ends without a newline; the text writer adds the line breaks itself.
            builder.Append(", " + Resources.SplitResultsHtmlFileHeader);
        }

        /// <summary>
        /// Starts with an empty name column so that the control headings line up with the runner
        /// columns. Controls are sorted by Order; for example, order 1 with code "31" gives
        /// FormatPosition(1) followed by " [031]".
        /// </summary>
        protected void AppendHeaderRow(StringBuilder resultText, Course course)
        {
            AppendEmptyNameColumn(resultText);

            foreach (var control in course.Controls.OrderBy(c => c.Order))
            {
                AppendControlColumn(resultText,
                    Utilities.FormatPosition(control.Order) + " [" + FormatControlCode(control.ControlCode) + "]");
            }

            AppendControlColumn(resultText, Resources.SplitResultsResult);
        }

        protected void AppendControlColumn(StringBuilder resultText, string columnValue)
        {
            // Right-aligned in 11 characters; longer values are not cut and shift the rest of the
            // line.
            resultText.Append($"{columnValue,ControlColumnWidth}");
        }

        protected void AppendResultControlColumn(StringBuilder resultText, string columnValue, int position)
        {
            // The markup from the hooks sits outside the padded value, so it adds no visible
            // width.
            resultText.Append($"{PositionStart(position)}{columnValue,ControlColumnWidth}{PositionEnd(position)}");
        }

        protected static void AppendEmptyNameColumn(StringBuilder resultText)
        {
            // Writes 31 spaces, the width of AppendNameColumn's output, so the second lines and
            // the header align with the named lines.
            resultText.Append($"{string.Empty,PositionColumnWidth}").Append(" ").Append($"{string.Empty,PersonNameColumnWidth}");
        }

        protected static void AppendNameColumn(StringBuilder resultText, int position, string name)
        {
            var positionText = Utilities.FormatPosition(position);
            // Position 99999 prints as an empty position field.
            if (position == 99999)
            {
                positionText = string.Empty;
            }

            resultText.Append($"{positionText,PositionColumnWidth}").Append(" ").Append($"{name,-PersonNameColumnWidth}");
        }

        protected string FormatControlCode(string controlCode)
        {
            // Numeric codes are zero-padded to three digits, so "31" becomes "031" and "1234"
            // stays "1234"; non-numeric codes such as "A5" are used unchanged.
            if (int.TryParse(controlCode, out int cc))
            {
                 return $"{cc:000}";
            }

            return controlCode;
        }

        /// <summary>
        /// RowStart and RowEnd wrap each runner's two-line block, while PositionStart and
        /// PositionEnd wrap each control cell and receive its position.
        /// </summary>
        protected abstract void RowStart(StringBuilder resultText, bool evenRow);

        protected abstract void RowEnd(StringBuilder resultText);

        protected abstract string PositionStart(int position);

        protected abstract string PositionEnd(int position);
    }
}
