/*
 * Writes split results as delimiter-separated text using the shared split-result helpers. It calls
 * GetResults, ShowPersonInResults, GetName, FormatResult and ResolveTime from the base class
 * directly rather than AppendResults, so the row and position hooks below add nothing.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using System.Collections.Generic;
using System.Linq;
using EResultsLite.Properties;
using System.Text;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.SplitResults
{
    public class SplitResultsCsvWriter : SplitResultsWriterBase, IResultsWriter
    {
        public SplitResultsCsvWriter(ISplitTimesCalculator splitTimesCalculator) : base(splitTimesCalculator)
        {
        }

        /// <summary>
        /// One table per course: a header row of course, name, the control codes and the result,
        /// then one row per shown runner with the position and total time at each control.
        /// </summary>
        public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
        {
            var delimiter = settings.CsvDelimiter;
            var results = GetResults(courses);
            var resultText = new StringBuilder();

            foreach (var course in results.Keys.OrderBy(c => c.OrderNumber))
            {
                var header = new[] { Resources.Course, Resources.Name }
                    .Concat(course.Controls.OrderBy(c => c.Order).Select(c => c.ControlCode))
                    .Concat(new[] { Resources.SplitResultsResult });
                // Every line, the header included, ends with an extra delimiter after the last
                // field.
                resultText.AppendLine(string.Join(delimiter, header) + delimiter);

                // The method group binds to the static bool overload, so only valid, disqualified
                // and not-finished runners get a row.
                foreach (var result in results[course].Where(ShowPersonInResults))
                {
                    // Only the cumulative position and time appear for each control; for example,
                    // a runner third at a control gets "3-" followed by the formatted time, and a
                    // control with no positive time gives an empty field.
                    var row = new[] { course.Name, GetName(result.Person) }
                        .Concat(result.SplitResults.Select(s => FormatResult(s.TotalPosition, s.TotalTime)))
                        .Concat(new[] { ResolveTime(result.Person) });
                    resultText.AppendLine(string.Join(delimiter, row) + delimiter);
                }
            }

            return resultText.ToString();
        }

        protected override string PositionEnd(int position)
        {
            return string.Empty;
        }

        protected override string PositionStart(int position)
        {
            return string.Empty;
        }

        protected override void RowEnd(StringBuilder resultText)
        {
        }

        protected override void RowStart(StringBuilder resultText, bool evenRow)
        {
        }
    }
}
