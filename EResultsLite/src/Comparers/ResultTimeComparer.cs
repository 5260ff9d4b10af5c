/*
 * Orders persons for the results: accepted results first by time, shortest first, then the rest
 * by status, and those without a result status last.
 */
using EResultsLite.DTO;
using System.Collections.Generic;
using static EResultsLite.Common.Model.Result;

namespace EResultsLite.Comparers
{
    public class ResultTimeComparer : IComparer<Person>
    {
        public int Compare(Person x, Person y)
        {
            var byStatus = Rank(x).CompareTo(Rank(y));
            if (byStatus != 0 || x.ResultStatus != ResultStatus.Valid)
            {
                return byStatus;
            }
            return x.Result.CompareTo(y.Result);
        }

        private static int Rank(Person person)
        {
            return person.ResultStatus == ResultStatus.Valid ? -1 : (int?)person.ResultStatus ?? int.MaxValue;
        }
    }
}
