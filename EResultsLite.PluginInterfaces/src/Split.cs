/*
 * Per-control record with two positions and two TimeSpans, all settable; Control and Punch are
 * separate strings.
 */
using System;

namespace EResultsLite.PluginInterfaces {
    public class Split {
        public string Control { get; set; }

        public string Punch { get; set; }

        public int SplitPosition { get; set; }

        public TimeSpan SplitTime { get; set; }

        public int TotalPosition { get; set; }

        public TimeSpan TotalTime { get; set; }
    }
}
