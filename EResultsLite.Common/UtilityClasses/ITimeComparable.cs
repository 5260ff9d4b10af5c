/*
 * Something that has a time in seconds by which it can be ordered.
 */
namespace EResults.UtilityClasses
{
    public interface ITimeComparable
    {
        int GetTime();
    }
}
