/*
 * Mutable result record passed to IResultsPrinter.PrintResults; every property is settable, and
 * the string and list ones start null.
 */
using System;
using System.Collections.Generic;

namespace EResultsLite.PluginInterfaces {
    public class Results {
        public string Name { get; set; }

        public string Club { get; set; }

        public int Card { get; set; }

        public DateTime CardReadTime { get; set; }

        /// <summary>
        /// Nullable, so a time can be absent; reading Value when empty throws.
        /// </summary>
        public TimeSpan? ResultTime { get; set; }

        public TimeSpan? StartTime { get; set; }

        public TimeSpan? FinishTime { get; set; }

        public int Position { get; set; }

        public Status Status { get; set; }

        public string RawCardData { get; set; }

        /// <summary>
        /// Starts null unless assigned.
        /// </summary>
        public List<Split> SplitTimes { get; set; }

        public int FinishedCount { get; set; }

        public int OpenCount { get; set; }

        public string Course { get; set; }
    }
}
