/*
 * Timing conversions that the card reading uses.
 */
using System;

namespace EResults.UtilityClasses.Interfaces
{
    public interface IProvideCalculation
    {
        int GetTimeValue(TimeSpan time, int timingAccuracy);

        DateTime RoundTime(DateTime dt, int timingAccuracy);
    }
}
