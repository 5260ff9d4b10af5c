/*
 * Writes split results as plain fixed-width text. For each course in OrderNumber order it writes
 * the course name line, a blank line, the control header row and the runners' two-line blocks from
 * the base AppendResults, followed by two blank lines. Plain text has no markup, so the row and
 * position hooks are empty and the base column widths alone keep the columns aligned.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EResultsLite.Services.Interfaces;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.SplitResults
{
    public class SplitResultsTextWriter : SplitResultsWriterBase, IResultsWriter
    {
        public SplitResultsTextWriter(ISplitTimesCalculator splitTimesCalculator) : base(splitTimesCalculator)
        {
        }

        public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
        {
            var results = GetResults(courses);
            var resultText = new StringBuilder();

            foreach (var course in results.Keys.OrderBy(c => c.OrderNumber))
            {
                var courseResults = results[course];

                AppendCourseName(resultText, course);

                resultText.AppendLine().AppendLine();

                AppendHeaderRow(resultText, course);
                resultText.AppendLine();

                AppendResults(resultText, courseResults);

                resultText.AppendLine().AppendLine();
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
