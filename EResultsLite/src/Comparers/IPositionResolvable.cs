/*
 * A timed item that is given its place once a list of such items is ranked.
 */
using EResults.UtilityClasses;

namespace EResultsLite.Comparers
{
    public interface IPositionResolvable : ITimeComparable
    {
        void SetPosition(int position);
    }
}
