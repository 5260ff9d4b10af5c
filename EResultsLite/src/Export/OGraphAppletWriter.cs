/*
 * Builds a plain-text split-time listing: each course gets a "#Sarja" header line followed by one
 * line per remaining competitor holding position, name and leg times, separated by pipes. Split lines
 * come from the split-time calculator, with one calculation per course.
 */
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Generic;
using EResultsLite.Common.Model;
using System.Text;
using System.Linq;
using EResultsLite.DTO;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.Export
{
    public class OGraphAppletWriter
    {
        private readonly ISplitTimesCalculator _splitTimeCalculator;

        public OGraphAppletWriter(ISplitTimesCalculator splitTimeCalculator)
        {
            _splitTimeCalculator = splitTimeCalculator;
        }

        public string Write(IEnumerable<Course> courses)
        {
            var result = new StringBuilder();

            foreach (var course in courses)
            {
                result.AppendLine("#Sarja " + course.Name);

                var splitTimes = _splitTimeCalculator.CalculateSplitTimesForCourse(course);
                // Lines whose Position equals 99999 are dropped, and the rest keep the order the
                // calculator returned.
                var okTimes = splitTimes.Where(splitTime => splitTime.Person.Position != 99999);

                foreach (var splitTime in okTimes)
                {
                    result.Append(splitTime.Person.Position)
                            .Append("|" + splitTime.Person.Name);

                    foreach (var splitResult in splitTime.SplitResults)
                    {
                        result.Append("|" + FormatSplitTime(splitResult));
                    }

                    result.AppendLine();
                }
            }

            return result.ToString();
        }

        private static string FormatSplitTime(SplitResult split)
        {
            // Zero or negative leg times print as "0".
            if (split.SplitTime <= 0)
            {   
                return "0";
            }

            // Example: 3725 s gives "10205" and 125 s gives "0205"; minutes and seconds always
            // take two digits, hours appear only when non-zero, and there are no separators.
            var t = TimeSpan.FromSeconds(split.SplitTime);
            return t.Hours > 0 
                ? $"{t.Hours}{t.Minutes:00}{t.Seconds:00}"
                : $"{t.Minutes:00}{t.Seconds:00}";
        }
    }
}
