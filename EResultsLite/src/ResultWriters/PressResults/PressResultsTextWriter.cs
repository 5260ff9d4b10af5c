/*
 * Builds one press-style paragraph per course, headed by the competition name and date. Courses
 * are written in OrderNumber order. Each paragraph holds the course name, the competitor counts,
 * the finishers as "position) name club, time," and then the no-time, disqualified and DNF
 * groups as "name club,". Every entry ends in a comma, so after each course that ends in one, the
 * last comma in the text is turned into a full stop.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Properties;
using IResultsCalculator = EResultsLite.Services.Interfaces.IResultsCalculator;
using ResultStatus = EResultsLite.Common.Model.Result.ResultStatus;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.PressResults
{
	public class PressResultsTextWriter : FinalResultsWriterBase, IResultsWriter
	{
		public PressResultsTextWriter(IResultsCalculator resultsCalculator) : base(resultsCalculator)
		{
		}

		public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
		{
			var resultsPerCourse = GetResults(courses);
			var resultText = new StringBuilder();

			AppendCompetitionName(competition, resultText);

			// Dictionary key order is not defined, so sorting by OrderNumber fixes the order of
			// courses in the text.
			foreach (var course in resultsPerCourse.Keys.OrderBy(c => c.OrderNumber))
			{
				var courseResults = resultsPerCourse[course];

				AppendCourseName(resultText, course);
				resultText.Append(" ");
				AppendCompetitorCounts(resultText, courseResults, true);
				resultText.Append(" ");
				AppendResults(resultText, courseResults, settings);

				// Ei haluta pilkkua ennen pistettä
				var text = resultText.ToString().Trim();
				resultText = new StringBuilder(text.EndsWith(",") ? ReplaceLastOccurrence(text, ",", ".") : text);

				resultText.AppendLine().AppendLine();
			}

			return resultText.ToString();
		}

		private static void AppendCompetitionName(Competition competition, StringBuilder resultText)
		{
			// With a blank name the whole heading is skipped, the date included, and the text
			// starts straight with the first course.
			if (!string.IsNullOrWhiteSpace(competition.Name))
			{
				resultText.Append(competition.Name);
				resultText.Append(" ");
				if (!string.IsNullOrWhiteSpace(competition.Date))
				{
					resultText.Append(competition.Date);
				}

				resultText.AppendLine();
				resultText.AppendLine();
			}
		}

		protected override void AppendResults(StringBuilder resultText, List<Person> courseResults, ResultWriteSettings settings)
		{
			// Only OK results get a position and a time, and each entry ends with ", ". For
			// example "1) Name Club, 25:10, " or, without club information, "1) Name 25:10, ".
			foreach (var result in courseResults.Where(r => r.ResultStatus.Value == ResultStatus.Valid))
			{
				resultText.Append($"{result.Position}) ").Append(GetName(result, settings) + " ").AppendIf(settings.IncludeClubInformation, ResolveClub(result) + ", ").Append(ResolveTime(result, true) + ", ");
			}

			AppendNoResult(resultText, courseResults, ResultStatus.NoTime, Resources.ResultStatusNoTime + ":", settings);
			AppendNoResult(resultText, courseResults, ResultStatus.Disqualified, Resources.ResultStatusDisqualified + ":", settings);
			AppendNoResult(resultText, courseResults, ResultStatus.DidNotFinish, Resources.ResultStatusDnf + ":", settings);
		}

		private void AppendNoResult(StringBuilder resultText, List<Person> courseResults, ResultStatus status, string statusText, ResultWriteSettings settings)
		{
			// The label is written only when at least one competitor has this status, so an empty
			// group leaves no trace.
			if (courseResults.Any(r => r.ResultStatus == status))
			{
				resultText.Append(statusText).Append(" ");

				foreach (var result in courseResults.Where(r => r.ResultStatus.Value == status))
				{
					resultText.Append(GetName(result, settings)).AppendIf(settings.IncludeClubInformation, " " + ResolveClub(result)).Append(", ");
				}
			}
		}

		private string ResolveClub(Person person)
		{
			// A blank club is printed as "-" so the entry keeps its name, club and time shape.
			if (string.IsNullOrWhiteSpace(person.Club))
			{
				return "-";
			}

			return person.Club;
		}

		private static string ReplaceLastOccurrence(string source, string find, string replace)
		{
			var place = source.LastIndexOf(find);

			if (place == -1)
			{
				return source;
			}

			// For "1) A 25:10," with find ",", the last comma is at index 10. It is removed and
			// "." is inserted there, giving "1) A 25:10.".
			return source.Remove(place, find.Length).Insert(place, replace);
		}
	}
}
