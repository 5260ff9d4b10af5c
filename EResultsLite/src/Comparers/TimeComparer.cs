/*
 * Orders timed items by time, shortest first.
 */
using EResults.UtilityClasses;
using System.Collections.Generic;

namespace EResultsLite.Comparers
{
    public class TimeComparer : IComparer<ITimeComparable>
    {
        public int Compare(ITimeComparable x, ITimeComparable y)
        {
            return x.GetTime().CompareTo(y.GetTime());
        }
    }
}
