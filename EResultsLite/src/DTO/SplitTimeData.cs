/*
 * What the split times window shows for one competitor: the course, its control codes, the card's
 * raw content, the card type and the split rows.
 */
using EResultsLite.Common.Model;
using System.Collections.Generic;

namespace EResultsLite.DTO
{
    public class SplitTimeData
    {
        public string CourseName { get; set; }
        public string CourseControls { get; set; }
        public string RawCardData { get; set; }
        public Result.ResultType ResultType { get; set; }
        public IEnumerable<PunchInfo> Punches { get; set; }
    }
}
