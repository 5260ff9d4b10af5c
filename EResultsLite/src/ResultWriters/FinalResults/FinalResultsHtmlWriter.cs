/*
 * Builds a whole HTML results page. Each course, in OrderNumber order, gets an H3 heading and a
 * PRE block holding its competitor counts and results as plain text. The collected text then fills
 * the placeholders of HtmlTemplates.ResultPageTemplate, together with the charset, a fixed
 * generator string, the local creation time and the header from ResolveHeader.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.XPath;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using IResultsCalculator = EResultsLite.Services.Interfaces.IResultsCalculator;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.FinalResults
{
	public class FinalResultsHtmlWriter : FinalResultsWriterBase, IResultsWriter
	{
		public FinalResultsHtmlWriter(IResultsCalculator resultsCalculator) : base(resultsCalculator)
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
				resultText.AppendLine("<PRE>");
				AppendCompetitorCounts(resultText, courseResults, false);
				resultText.AppendLine().AppendLine();
				AppendResults(resultText, courseResults, settings);
				resultText.AppendLine("</PRE>");
			}

			// Content is substituted last, so placeholder-like text inside the results is not
			// replaced by the earlier calls.
			return HtmlTemplates.ResultPageTemplate
				.Replace("[%charset%]", "UTF-8")
				.Replace("[%generator%]", "EResults Lite 4.7.1.2026")
				.Replace("[%created%]", System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString())
				.Replace("[%header%]", ResolveHeader(settings.FinalResultsHeader, competition))
				.Replace("[%content%]", resultText.ToString());
		}

		protected override void AppendCourseName(StringBuilder builder, Course course)
		{
			builder
				.Append("<H3>" + WebUtility.HtmlEncode(course.Name));

			// Length is shown only when positive: "<H3>A 5.2km</H3>" for a length of 5.2, but
			// "<H3>A</H3>" for a zero length.
			if (course.Length > 0)
			{
				builder.Append($" {course.Length}km");
			}

			builder.AppendLine("</H3>").AppendLine();
		}

		protected override void AppendResults(StringBuilder resultText, List<Person> courseResults, ResultWriteSettings settings)
		{
			// The results are plain text padded into columns, so they are encoded after the padding.
			var results = new StringBuilder();
			base.AppendResults(results, courseResults, settings);
			resultText.Append(WebUtility.HtmlEncode(results.ToString()));
		}
	}
}
