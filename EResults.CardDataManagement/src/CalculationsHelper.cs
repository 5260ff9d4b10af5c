/*
 * Converts timing values: it turns a time span into a count of accuracy units and rounds a clock
 * time to the nearest whole second.
 */
using EResults.UtilityClasses.Interfaces;
using System;

namespace EResults.CardDataManagement
{
    public class CalculationsHelper: IProvideCalculation
    {
        public int GetTimeValue(TimeSpan time, int timingAccuracy)
        {
            // Convert.ToInt32 on the double rounds to the nearest value with ties to even, so 1500
            // ms at accuracy 1000 gives 2, and 2500 ms also gives 2.
            return Convert.ToInt32(Convert.ToInt32(time.TotalMilliseconds) / (double)timingAccuracy);
        }

        public DateTime RoundTime(DateTime dt, int timingAccuracy)
        {
            var ts = dt.TimeOfDay;
            var roundedTimeOfDay = new TimeSpan(ts.Hours, ts.Minutes, ts.Seconds);
            // Milliseconds of 500 or more carry into the next second, so 10:00:00.600 becomes
            // 10:00:01, and 23:59:59.600 becomes midnight of the next day.
            if (ts.Milliseconds >= 500)
            {
                roundedTimeOfDay = roundedTimeOfDay.Add(TimeSpan.FromSeconds(1));
            }

            return new DateTime(dt.Year, dt.Month, dt.Day).Add(roundedTimeOfDay);
        }
    }
}
