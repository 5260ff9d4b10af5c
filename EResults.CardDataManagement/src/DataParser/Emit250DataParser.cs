/*
 * Splits one comma-separated card record into a CardData. The card number and read time come from
 * fixed fields, and from field 9 onward the values are read as code and time pairs. Pairs with
 * code 99 go to the control info list, and the others become punches up to and including the first
 * code 250.
 */
using System.Collections.Generic;
using EResults.CardDataManagement.Model;
using EResults.UtilityClasses;

namespace EResults.CardDataManagement.DataParser
{
    public class Emit250DataParser : ICardDataParser
    {
        /// <summary>
        /// Zero-based positions in the comma-split record.
        /// </summary>
        public static readonly int FieldMessageType = 0;
        public static readonly int FieldCardNo = 3;
        public static readonly int FieldCardReadTime = 5;
        public static readonly int FieldFirstResult = 9;


        public CardData Parse(string cardRawData)
        {
            var data = cardRawData.Split(',');

            var punches = new List<Punch>();
            var controlInfo = new List<string>();
            // Steps two fields at a time and stops when fewer than two remain, so a trailing odd
            // field is ignored. A non-numeric code or time makes int.Parse throw.
            for (var i = FieldFirstResult; i + 1 < data.Length; i+=2)
            {
                var punchCode = int.Parse(data[i]);
                var punchTime = int.Parse(data[i + 1]);

                if (punchCode == 99)
                {
                    // Keeps the field two positions before the 99. That is the previous pair's
                    // code, or header field 7 when 99 is the first pair. The 99 pair itself is
                    // never added as a punch.
                    controlInfo.Add(data[i-2]);
                }
                else
                {
                    punches.Add(new Punch
                    {
                        Code = punchCode.ToString(),
                        Time = punchTime
                    });

                    // Read cards finish with end of record (code == 250)
                    if (punchCode == 250)
                    {
                        break;
                    }
                }
            }

            return new CardData
            {
                CardType = GetCardReaderType(),
                RawCardData = cardRawData,
                CardNo = int.Parse(data[FieldCardNo].Replace("\"", "")),
                CardReadTime = Utilities.ParseCardReadTime(data[FieldCardReadTime]),
                ControlInfo = controlInfo,
                Punches = punches,
            };
        }

        /// <summary>
        /// Subclasses override this to reuse the parsing while reporting their own reader type.
        /// </summary>
        protected virtual CardReaderType GetCardReaderType()
        {
            return CardReaderType.Emit250;
        }
    }
}
