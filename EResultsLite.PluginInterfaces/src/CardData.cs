/*
 * Plain settable holder; Punches starts null unless a caller assigns a list.
 */
using System;
using System.Collections.Generic;

namespace EResultsLite.PluginInterfaces {
    public class CardData {
        public int Card { get; set; }

        public DateTime CardReadTime { get; set; }

        public List<Punch> Punches { get; set; }
    }
}
