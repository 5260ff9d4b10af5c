/*
 * Produces delimited text listing every competitor of every course, one row each, under a header
 * row that starts with the data-transfer comment marker. The columns are card, course, name, club,
 * start time, loan card and identifier, separated by the shared column delimiter from Constants,
 * and header labels come from localised resources.
 */
using EResultsLite.Common;
using EResultsLite.Common.Model;
using EResultsLite.Properties;
using System.Collections.Generic;
using System.Text;

namespace EResultsLite.Export
{
    public class PersonListWriter
    {
        public string Write(IEnumerable<Course> courses)
        {
            var delimiter = Constants.DataTransferFileColumnDelimiter;
            var result = WriteHeader();
            foreach (var course in courses)
            {
                foreach (var competitor in course.Competitors)
                {
                    // Every field, the last one included, is followed by the delimiter before the
                    // line break; a null value such as a missing start time becomes an empty field
                    // through interpolation.
                    result.Append($"{competitor.Card}{delimiter}")
                            .Append($"{GetCourseName(course)}{delimiter}")
                            .Append($"{competitor.Name}{delimiter}")
                            .Append($"{competitor.Club}{delimiter}")
                            .Append($"{competitor.StartTime}{delimiter}")
                            .Append($"{BoolToNumber(competitor.LoanCard)}{delimiter}")
                            .Append($"{competitor.Identifier}{delimiter}")
                            .AppendLine();
                }
            }

            return result.ToString();
        }

        private static StringBuilder WriteHeader()
        {
            var delimiter = Constants.DataTransferFileColumnDelimiter;
            var result = new StringBuilder();
            // The comment marker and a space come before the first label, so the header is set
            // apart from the data rows that follow.
            return result.Append($"{Constants.DataTransferFileCommentMarker} ")
                      .Append($"{Resources.Card}{delimiter}")
                      .Append($"{Resources.Course}{delimiter}")
                      .Append($"{Resources.Name}{delimiter}")
                      .Append($"{Resources.Club}{delimiter}")
                      .Append($"{Resources.StartTime}{delimiter}")
                      .Append($"{Resources.LoanCard}{delimiter}")
                      .Append($"{Resources.Identifier}{delimiter}")
                      .AppendLine();
        }

        /// <summary>
        /// Courses that are not editable leave the course column empty, while their competitors are
        /// still listed.
        /// </summary>
        private static string GetCourseName(Course course)
        {
            if (!course.Editable)
            {
                return string.Empty;
            }
            return course.Name;
        }

        private static int BoolToNumber(bool loanCard)
        {
            // The loan card flag is written as 1 or 0 rather than True or False.
            return loanCard ? 1 : 0;
        }
    }
}
