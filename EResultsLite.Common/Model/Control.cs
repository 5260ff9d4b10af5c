/*
 * One control of a course: its place in the course, its code and the punch codes that count for it.
 */
using System.Collections.Generic;

namespace EResultsLite.Common.Model
{
    public class Control
    {
        public int Order { get; set; }

        public string ControlCode { get; set; }

        public List<string> PunchCodes { get; set; }

        public Control()
        {
            PunchCodes = new List<string>();
        }

        public Control(int order, string controlCode, List<string> punchCodes)
        {
            Order = order;
            ControlCode = controlCode;
            PunchCodes = punchCodes;
        }
    }
}
