/*
 * A competitor's time and place at one control of a course: the split from the previous control
 * and the total time from the start, each with its place among the course's competitors.
 */
namespace EResultsLite.DTO
{
    public class SplitResult
    {
        public string Control { get; set; }
        public int Order { get; set; }
        public int SplitTime { get; set; }
        public int SplitPosition { get; set; }
        public int TotalTime { get; set; }
        public int TotalPosition { get; set; }
    }
}
