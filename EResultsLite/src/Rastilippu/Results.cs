/*
 * Request bodies that the result senders serialize to camelCase JSON. They post lists of SPCourse
 * to an event's course endpoint and lists of SPResult to each course's result endpoint.
 */
using System.Collections.Generic;

namespace EResultsLite.Rastilippu
{
    public class SPCourses
    {
        public List<SPCourse> Courses { get; set; }
        public string EventUuid { get; set; }
    }

    public class SPCourse
    {
        public List<string> Controls { get; set; }
        public string Id { get; set; }
        public int Length { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }

    public class SPResult
    {
        public string Club { get; set; }
        public List<SPControlTime> ControlTimes { get; set; }
        /// <summary>
        /// The senders group results by this value, and it becomes the path segment of the result
        /// upload URL.
        /// </summary>
        public string CourseId { get; set; }
        public string EmitNumber { get; set; }
        public string EventUuid { get; set; }
        public string Name { get; set; }
        public string ReadTime { get; set; }
        public string ResultId { get; set; }
        public string SportId { get; set; }
        public string StartTime { get; set; }
        public int Status { get; set; }
    }

    public class SPControlTime
    {
        public string Code { get; set; }
        public int Time { get; set; }
    }
}
