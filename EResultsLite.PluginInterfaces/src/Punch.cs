/*
 * Plain settable holder pairing a punch code with two TimeSpan values.
 */
using System;

namespace EResultsLite.PluginInterfaces {
    public class Punch {
        public string PunchCode { get; set; }

        public TimeSpan PunchTime { get; set; }

        public TimeSpan TotalTime { get; set; }
    }
}
