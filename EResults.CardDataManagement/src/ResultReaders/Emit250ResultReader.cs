/*
 * Checks a card's punches against a course's controls in order and works out a result time. Every
 * scan moves forward through the punches and stops at the first code 250 record. The time is
 * either the chosen punch's stored time or, given a start time, a finish time taken from the card
 * read clock minus the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResults.CardDataManagement.Model;
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using Punch = EResults.CardDataManagement.Model.Punch;

namespace EResults.CardDataManagement.ResultReaders
{
    public class Emit250ResultReader : IResultReader
    {
        /// <summary>
        /// Code of the end-of-record entry. Scans stop at it, and its time anchors the finish time
        /// calculation.
        /// </summary>
        private const string CardReaderCode = "250";

        /// <summary>
        /// The order check and the time are resolved separately, so ResultTime can be set while
        /// CorrectPunches is false.
        /// </summary>
        public ResultData Read(CardData cardData, Course course)
        {
            var isCorrect = ResolveCorrectPunches(cardData, course, out var correctPunchesCount);
            var result = CalculateResultTime(cardData, course);

            return new ResultData { CardNo = cardData.CardNo, ResultTime = result, CorrectPunches = isCorrect, CorrectPunchesCount = correctPunchesCount };
        }

        public ResultData Read(CardData cardData, Course course, string startTime)
        {
            var isCorrect = ResolveCorrectPunches(cardData, course, out var correctPunchesCount);
            var result = CalculateResultTime(cardData, course, startTime);

            return new ResultData { CardNo = cardData.CardNo, ResultTime = result, CorrectPunches = isCorrect, CorrectPunchesCount = correctPunchesCount };
        }

        public int CalculateResultTime(CardData cardData)
        {
            return ResolveResultWithoutCourse(cardData, string.Empty);
        }

        public int CalculateResultTime(CardData cardData, string startTime)
        {
            return ResolveResultWithoutCourse(cardData, startTime);
        }

        public int CalculateResultTime(CardData cardData, Course course)
        {
            return ResolveResultWithCourse(cardData, course, string.Empty);
        }

        public int CalculateResultTime(CardData cardData, Course course, string startTime)
        {
            return ResolveResultWithCourse(cardData, course, startTime);
        }

        /// <summary>
        /// Greedy in-order match: each control, taken by ascending Order, claims the first matching
        /// punch after the previous match. For controls 31 and 32 and punches 32, 31, 32, 250, it
        /// matches indexes 1 and 2 and returns true with a count of 2. The first unmatched control
        /// returns false, leaving the count at the matches found so far. An empty course returns
        /// true with 0.
        /// </summary>
        private static bool ResolveCorrectPunches(CardData cardData, Course course, out int correctPunchesCount)
        {
            var lastCheckedPunchIndex = 0;
            correctPunchesCount = 0;

            foreach (var control in course.Controls.OrderBy(c => c.Order))
            {
                var isCorrect = false;
                var punches = cardData.Punches.ToList();

                for (var i = lastCheckedPunchIndex; i < punches.Count; i++)
                {
                    var punchCode = punches[i].Code;

                    if (punchCode == CardReaderCode)
                    {
                        break;
                    }

                    // A control can list several codes, and any one of them counts.
                    if (control.PunchCodes.Contains(punchCode))
                    {
                        lastCheckedPunchIndex = i + 1;
                        isCorrect = true;
                        correctPunchesCount++;
                        break;
                    }
                }

                if (!isCorrect)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The i &gt; 0 test skips a 250 in first place, which has no punch before it. With no
        /// usable 250 the result is 0.
        /// </summary>
        private static int ResolveResultWithoutCourse(CardData cardData, string startTime)
        {
            var punches = cardData.Punches.ToList();

            for (var i = 0; i < punches.Count; i++)
            {
                if (punches[i].Code == CardReaderCode && i > 0)
                {
                    var start = startTime.ToTimeOrNull();
                    if (start == null)
                    {
                        return punches[i-1].Time;
                    }

                    return GetResultTime(cardData.CardReadTime, punches, i - 1, start.Value);
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike the order check, a missed control does not stop the loop; it only leaves the
        /// search index where it was. Only a match on the last control yields a time, and an empty
        /// course or an unmatched last control gives 0.
        /// </summary>
        private static int ResolveResultWithCourse(CardData cardData, Course course, string startTime)
        {
            if (!course.Controls.Any())
            {
                return 0;
            }

            var lastCheckedPunchIndex = 0;
            var lastControlOrder = course.Controls.Max(c => c.Order);

            foreach (var control in course.Controls.OrderBy(c => c.Order))
            {
                var isLastControl = control.Order == lastControlOrder;
                var isCorrect = false;
                var punches = cardData.Punches.ToList();

                for (var i = lastCheckedPunchIndex; i < punches.Count; i++)
                {
                    var punchCode = punches[i].Code;

                    if (punchCode == CardReaderCode)
                    {
                        break;
                    }

                    if (control.PunchCodes.Contains(punchCode))
                    {
                        lastCheckedPunchIndex = i + 1;
                        isCorrect = true;
                        break;
                    }
                }

                if (isLastControl && isCorrect)
                {
                    var start = startTime.ToTimeOrNull();
                    if (start == null)
                    {
                        // lastCheckedPunchIndex was set one past the matched punch, so minus one
                        // is the last control's punch.
                        return punches[lastCheckedPunchIndex - 1].Time;
                    }

                    return GetResultTime(cardData.CardReadTime, punches, lastCheckedPunchIndex - 1, start.Value);
                }
            }

            return 0;
        }

        /// <summary>
        /// Treats punch times as seconds. The gap between the last control punch and the 250 record
        /// is taken off the card read clock time to get the finish, and then the start is
        /// subtracted. A last punch at 3600, a 250 at 3630, a read at 11:00:30 and a start of
        /// 10:00:00 give a finish of 11:00:00 and a result of 3600 seconds.
        /// </summary>
        private static int GetResultTime(DateTime cardReadTime, IReadOnlyList<Punch> punches, int lastControlIndex,
            TimeSpan start)
        {
            var lastPunchTime = punches[lastControlIndex].Time;
            var readDelayInSeconds = punches.First(p => p.Code.ToString() == CardReaderCode).Time - lastPunchTime;

            var finishTimeSpan = cardReadTime.TimeOfDay.Subtract(TimeSpan.FromSeconds(readDelayInSeconds));
            var result = finishTimeSpan.Subtract(start);
            return (int)result.TotalSeconds;
        }
    }
}
