/*
 * Writes plain-text results. For each course, in OrderNumber order, it writes the heading, the
 * competitor counts and the results, using the base class's own heading and result formatting,
 * with a blank line after every block.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using IResultsCalculator = EResultsLite.Services.Interfaces.IResultsCalculator;
using Result = EResultsLite.Common.Model.Result;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.FinalResults
{
	public class FinalResultsTextWriter : FinalResultsWriterBase, IResultsWriter
	{
		public FinalResultsTextWriter(IResultsCalculator resultsCalculator) : base(resultsCalculator)
		{
		}

		public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
		{
			var resultsPerCourse = GetResults(courses);
			var resultText = new StringBuilder();

			foreach (var course in resultsPerCourse.Keys.OrderBy(c => c.OrderNumber))
			{
				var courseResults = resultsPerCourse[course];

				AppendCourseName(resultText, course);
				// Two line breaks end the heading line and leave one blank line before the counts.
				resultText.AppendLine().AppendLine();
				AppendCompetitorCounts(resultText, courseResults, false);
				resultText.AppendLine().AppendLine();
				AppendResults(resultText, courseResults, settings);
				resultText.AppendLine().AppendLine();
			}

			return resultText.ToString();
		}
	}
}
