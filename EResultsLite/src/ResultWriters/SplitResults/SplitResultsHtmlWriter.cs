/*
 * Renders split results as an HTML page. For each course in OrderNumber order it writes an encoded
 * H3 heading and a PRE block holding the header row and the runners, then fills the split page
 * template. The base AppendResults calls back into the overrides here, which wrap each runner's
 * two lines in a striped span and colour the first three positions at each control. Names and
 * course names are HTML-encoded, but the header text is inserted as it is.
 */
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.SplitResults
{
    public class SplitResultsHtmlWriter : SplitResultsWriterBase, IResultsWriter
    {
        public SplitResultsHtmlWriter(ISplitTimesCalculator splitTimesCalculator) : base(splitTimesCalculator)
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

                resultText.AppendLine("<PRE>");

                AppendHeaderRow(resultText, course);
                resultText.AppendLine();
                AppendResults(resultText, courseResults);

                resultText.AppendLine("</PRE>");
            }

            // Content is substituted last, so text inside runner or course names that looks like a
            // placeholder is not replaced. The created stamp uses the current culture's short date
            // and long time formats.
            return HtmlTemplates.SplitResultPageTemplate
                .Replace("[%charset%]", "UTF-8")
                .Replace("[%generator%]", "EResults Lite 4.7.1.2026")
                .Replace("[%created%]", $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToLongTimeString()}")
                .Replace("[%header%]", ResolveHeader(settings.SplitResultsHeader, competition))
                .Replace("[%content%]", resultText.ToString());
        }

        protected override void AppendCourseName(StringBuilder builder, Course course)
        {
            // Only the course name is encoded; the length and the resource heading text are
            // appended as they are.
            builder.Append("<H3>" + WebUtility.HtmlEncode(course.Name));

            if (course.Length > 0)
            {
                builder.Append($" {course.Length}km");
            }

            builder.AppendLine(", " + Resources.SplitResultsHtmlFileHeader + "</H3>").AppendLine();
        }

        protected override string GetName(Person person)
        {
            // The name is padded to its column before it is encoded, so the column keeps the width
            // that the page shows.
            return WebUtility.HtmlEncode($"{base.GetName(person),-PersonNameColumnWidth}");
        }

        protected override string PositionEnd(int position)
        {
            // Closes a span only for positions 1 to 3, the same positions PositionStart opens one
            // for, so the markup stays balanced.
            return position > 0 && position < 4 ? HtmlTemplates.PositionSpanEnd : string.Empty;
        }

        protected override string PositionStart(int position)
        {
            switch (position)
            {
                case 1:
                    return HtmlTemplates.FirstPositionSpanStart;
                case 2:
                    return HtmlTemplates.SecondPositionSpanStart;
                case 3:
                    return HtmlTemplates.ThirdPositionSpanStart;
                default:
                    return string.Empty;
            }
        }

        protected override void RowEnd(StringBuilder resultText)
        {
            // The template's CSS adds a line break after each such span.
            resultText.Append(HtmlTemplates.RowSpanEnd);
        }

        protected override void RowStart(StringBuilder resultText, bool evenRow)
        {
            // evenRow comes from the toggle in the base class, so the background alternates from
            // one shown runner to the next.
            if (evenRow)
            {
                resultText.Append(HtmlTemplates.EvenRowSpanStart);
            }
            else
            {
                resultText.Append(HtmlTemplates.OddRowSpanStart);
            }
        }
    }
}
