/*
 * One row of a competitor's split times: the control, the punch matched to it, the split from the
 * previous punch and the time from the start, in seconds.
 */
namespace EResultsLite.DTO
{
    public class PunchInfo
    {
        public enum SplitType { Ok, Missing, Extra, Zero, Reader }

        public string ControlCode { get; set; }
        public int ControlOrder { get; set; }
        public string PunchCode { get; set; }
        public int PunchTime { get; set; }
        public int ResultTime { get; set; }
        public SplitType Type { get; set; }
    }
}
