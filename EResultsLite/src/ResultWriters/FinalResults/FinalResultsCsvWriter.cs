/*
 * Writes results as rows separated by settings.CsvDelimiter. For each course, in OrderNumber
 * order, a header row is built from the resource format, followed by one row per competitor of any
 * status. Each row holds the course name, length, name, optional club, card, position, time and
 * time difference, and every field is followed by the delimiter.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Properties;
using IResultsCalculator = EResultsLite.Services.Interfaces.IResultsCalculator;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.FinalResults
{
	public class FinalResultsCsvWriter : FinalResultsWriterBase, IResultsWriter
	{
		public FinalResultsCsvWriter(IResultsCalculator resultsCalculator) : base(resultsCalculator)
		{
		}

		public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
		{
			var resultsPerCourse = GetResults(courses);
			var resultText = new StringBuilder();

			foreach (var course in resultsPerCourse.Keys.OrderBy(c => c.OrderNumber))
			{
				var courseResults = resultsPerCourse[course];

				// The header is repeated before every course, so the output is one table per
				// course, run together.
				resultText.AppendLine(string.Format(Resources.FinalResultsCsvFileHeader, settings.CsvDelimiter));

				foreach (var result in courseResults)
				{
					// Rows end with a delimiter after the last field too. The club field is added
					// only when IncludeClubInformation is set.
					resultText.Append(course.Name + settings.CsvDelimiter)
						.Append($"{course.Length}{settings.CsvDelimiter}")
						.Append(GetName(result, settings) + settings.CsvDelimiter)
						.AppendIf(settings.IncludeClubInformation, result.Club + settings.CsvDelimiter)
						.Append($"{result.Card}{settings.CsvDelimiter}")
						.Append($"{result.Position}{settings.CsvDelimiter}")
						.Append(ResolveTime(result, false) + settings.CsvDelimiter)
						.Append(ResolveDiff(result) + settings.CsvDelimiter)
						.AppendLine();
				}
			}

			return resultText.ToString();
		}
	}
}
