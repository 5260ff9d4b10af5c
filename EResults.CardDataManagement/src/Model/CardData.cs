/*
 * Holds one parsed card read: the card number, the clock time of reading, the punches in card
 * order, the raw text and the entries collected for code 99.
 */
using System;
using System.Collections.Generic;
using EResults.CardDataManagement.DataParser;

namespace EResults.CardDataManagement.Model
{
    public class CardData
    {
        public CardReaderType? CardType { get; set; }

        public int CardNo { get; set; }

        public DateTime CardReadTime { get; set; }

        public IEnumerable<Punch> Punches { get; set; }

        public string RawCardData { get; set; }

        public List<string> ControlInfo { get; set; }

        /// <summary>
        /// Both collections start empty, so a new instance can be enumerated before any data is
        /// set.
        /// </summary>
        public CardData()
        {
            ControlInfo = new List<string>();
            Punches = new List<Punch>();
        }
    }
}
