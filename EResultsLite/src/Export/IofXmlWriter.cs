/*
 * Serialises courses and their results into an IOF XML 3.0 ResultList document through a
 * caller-supplied XmlTextWriter. Write emits the root element and an Event block. For each course
 * it then asks the split-time calculator for per-person split lines and the results calculator for
 * a Person list, and writes one ClassResult holding Class, Course and a PersonResult per listed
 * competitor. WriteResult nests Person, Organisation and Result elements, taking the start time
 * either from the registered start or from a card punch. Nothing here flushes or closes the
 * writer, so that stays with the caller.
 */
using EResults.UtilityClasses;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Generic;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using static EResultsLite.Common.Model.Result;
using System.Xml;
using EResultsLite.Properties;
using System.Linq;
using EResultsLite.Helpers;
using Course = EResultsLite.Common.Model.Course;
using Person = EResultsLite.DTO.Person;

namespace EResultsLite.Export
{
    public class IofXmlWriter
    {
        /// <summary>
        /// Quoting keeps the separators literal whatever the culture, including ':' which would
        /// otherwise be the culture's time separator; K appends an offset such as +02:00 for local
        /// values like DateTime.Now, Z for UTC values and nothing for unspecified ones.
        /// </summary>
        private const string ISO8601DateFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ssK";
        private readonly ISplitTimesCalculator _splitTimeCalculator;
        private readonly IResultsCalculator _resultsCalculator;

        public IofXmlWriter(ISplitTimesCalculator splitTimeCalculator, IResultsCalculator resultsCalculator)
        {
            _splitTimeCalculator = splitTimeCalculator;
            _resultsCalculator = resultsCalculator;
        }

        public void Write(XmlTextWriter xml, IEnumerable<Course> courses)
        {
            // Set before anything is written so the whole document comes out indented.
            xml.Formatting = Formatting.Indented;
            // The declaration is written as a processing instruction, so the encoding named here
            // is only text; the actual bytes follow the encoding the caller gave the writer.
            xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

            xml.WriteStartElement("ResultList");

            // Written as a plain xmlns attribute, this puts ResultList and every unprefixed
            // descendant in the IOF 3.0 namespace.
            xml.WriteStartAttribute("xmlns");
            xml.WriteString("http://www.orienteering.org/datastandard/3.0");
            xml.WriteEndAttribute();

            xml.WriteStartAttribute("xmlns:xsi");
            xml.WriteString("http://www.w3.org/2001/XMLSchema-instance");
            xml.WriteEndAttribute();

            xml.WriteStartAttribute("iofVersion");
            xml.WriteString("3.0");
            xml.WriteEndAttribute();

            xml.WriteStartAttribute("createTime");
            xml.WriteString(DateTime.Now.ToString(ISO8601DateFormat));
            xml.WriteEndAttribute();

            xml.WriteStartAttribute("creator");
            xml.WriteString("EResults Lite - 4.7.1.2026");
            xml.WriteEndAttribute();
            
            WriteEvent(xml);

            foreach (var course in courses)
            {
                // Split times are calculated once per course, before any PersonResult is written,
                // and are later matched to competitors by Person.Id.
                var splitResults = _splitTimeCalculator.CalculateSplitTimesForCourse(course);
                // Each course result becomes a Person DTO carrying the course name, status and
                // time; this list goes to CalculateResults and then on to WriteResult.
                var results = course.Results.Select(r => new Person(r.Competitor, course.Name, r.Result.Status, r.Result.Time)).ToList();
                _resultsCalculator.CalculateResults(results);

                xml.WriteStartElement("ClassResult");
                WriteClass(xml, course);
                WriteCourse(xml, course);
                
                // Competitors flagged NoNameInResults are left out entirely; the rest are sorted
                // by the numeric value of ResultStatus first and then by Time, so within one
                // status the smallest time comes first.
                foreach (var result in course.Results.Where(r => r.Competitor.NoNameInResults == false).OrderBy(r => r.Result.Status).ThenBy(r => r.Result.Time))
                {
                    WriteResult(xml, result, course, splitResults, results);
                }
                xml.WriteEndElement();
            }

            xml.WriteEndElement(); //End ResultList
        }

        private static void WriteClass(XmlTextWriter xml, Course course)
        {
            xml.WriteStartElement("Class");
            xml.WriteStartElement("Name");
            xml.WriteString(course.Name);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private static void WriteCourse(XmlTextWriter xml, Course course)
        {
            xml.WriteStartElement("Course");
            xml.WriteStartElement("Length");
            // Length is scaled by 1000 and rounded to an integer, e.g. 5.25 becomes 5250 and
            // 4.0004 becomes 4000.
            xml.WriteString(((int)Math.Round(course.Length * 1000)).ToString());
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private static void WriteResult(XmlTextWriter xml, 
                                        CourseResult result, 
                                        Course course,
                                        IEnumerable<SplitResultLine> splitResults,
                                        IEnumerable<Person> personResults)
        {
            xml.WriteStartElement("PersonResult");
            xml.WriteStartElement("Person");
            
            // Id is written only for a non-blank identifier, while Name, Organisation and Result
            // follow in every case.
            if (!String.IsNullOrWhiteSpace(result.Competitor.Identifier))
            {
                xml.WriteStartElement("Id");
                xml.WriteString(result.Competitor.Identifier);
                xml.WriteEndElement();
            }
            
            xml.WriteStartElement("Name");
            xml.WriteStartElement("Family");
            xml.WriteString(result.Competitor.Name.GetFamilyName());
            xml.WriteEndElement();
            xml.WriteStartElement("Given");
            xml.WriteString(result.Competitor.Name.GetGivenName());
            xml.WriteEndElement();
            xml.WriteEndElement();
            
            xml.WriteEndElement();

            xml.WriteStartElement("Organisation");
            xml.WriteStartElement("Name");
            xml.WriteString(result.Competitor.Club);
            xml.WriteEndElement();
            xml.WriteEndElement();

            xml.WriteStartElement("Result");


            // A CardReadTime equal to DateTime.MinValue skips StartTime in both branches. With a
            // registered start, the calendar date comes from the card read and the time of day
            // from StartTime.
            if (result.Competitor.StartTime.HasValue && result.Result.CardReadTime != DateTime.MinValue)
            {
                var date = result.Result.CardReadTime.Date;
                var time = result.Competitor.StartTime.Value;
                var dateTime = date.GetDateTime(time);
                xml.WriteStartElement("StartTime");
                xml.WriteString(dateTime.ToString(ISO8601DateFormat));
                xml.WriteEndElement();
            }
            else if (result.Result.CardReadTime != DateTime.MinValue)
            {
                // Without a registered start, the first punch whose code prints as "250" supplies
                // a seconds value that is subtracted from the read time of day; if there is no
                // such punch, no StartTime element is written.
                var elapsedAtRead = result.Result.Punches.FirstOrDefault(p => p.PunchCode.ToString() == "250")?.Time;
                if (elapsedAtRead.HasValue)
                {
                    // Example: a read at 10:30:00 (37800 s) with punch Time 600 gives 37200 s,
                    // which combined with the read date is 10:20:00.
                    var startTimeOfDay = TimeSpan.FromSeconds(result.Result.CardReadTime.TimeOfDay.TotalSeconds - elapsedAtRead.Value);
                    var dateTime = result.Result.CardReadTime.Date.GetDateTime(startTimeOfDay);
                    xml.WriteStartElement("StartTime");
                    xml.WriteString(dateTime.ToString(ISO8601DateFormat));
                    xml.WriteEndElement();
                }
            }

            var status = GetStatus(result.Result.Status);
            xml.WriteStartElement("Time");
            // Time is written in its default string form whatever the status, so rows that are not
            // OK still carry it.
            xml.WriteString(result.Result.Time.ToString());
            xml.WriteEndElement();

            xml.WriteStartElement("Status");
            xml.WriteString(status);
            xml.WriteEndElement();


            // SingleOrDefault yields null when the competitor has no split line, and it throws if
            // two lines share the same Id.
            var splitTime = splitResults.SingleOrDefault(r => r.Person.Id == result.Competitor.Id);

            if (splitTime != null)
            {
                // Every control of the course gets a SplitTime in control Order, even when the
                // competitor's splits lack that control; such an entry carries only its
                // ControlCode.
                foreach (var control in course.Controls.OrderBy(c => c.Order))
                {
                    // The split is matched by Order, and its TotalTime, not the leg SplitTime, is
                    // the value written as Time.
                    var controlSplit = splitTime.SplitResults.SingleOrDefault(r => r.Order == control.Order);
                    WriteSplitTime(xml, control.ControlCode, controlSplit?.TotalTime);
                }
            }


            xml.WriteStartElement("ControlCard");
            xml.WriteString(result.Competitor.Card.ToString());
            xml.WriteEndElement();

            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        private static string GetStatus(ResultStatus status)
        {
            // Any ResultStatus value not matched below is reported as Active.
            switch (status)
            {
                case ResultStatus.Valid:
                    return "OK";
                case ResultStatus.Disqualified:
                    return "Disqualified";
                case ResultStatus.DidNotFinish:
                    return "DidNotFinish";
                case ResultStatus.DidNotStart:
                    return "DidNotStart";
                case ResultStatus.NotCompeting:
                    return "NotCompeting";
                default:
                    return "Active";
            }
        }

        private static void WriteSplitTime(XmlTextWriter xml, string controlCode, int? time)
        {
            xml.WriteStartElement("SplitTime");
            xml.WriteStartElement("ControlCode");
            xml.WriteString(controlCode);
            xml.WriteEndElement();
            // A null time leaves out the Time child, so the SplitTime holds only the control code.
            if (time != null)
            {
                xml.WriteStartElement("Time");
                xml.WriteString(time.Value.ToString());
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private static void WriteEvent(XmlTextWriter xml)
        {
            xml.WriteStartElement("Event");
            xml.WriteStartElement("Name");
            // The event name joins resource text with today's date in the current culture's short
            // date format, so it reflects the day of export.
            xml.WriteString(Resources.IofXmlResults + " " + DateTime.Now.ToShortDateString());
            xml.WriteEndElement();
            xml.WriteEndElement();
        }
    }
}
