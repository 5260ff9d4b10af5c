/*
 * A stored punch: the control code and the running time in seconds.
 */
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class Punch
    {
        [DataMember] public string PunchCode { get; set; }
        [DataMember] public int Time { get; set; }

        public Punch()
        {
        }

        public Punch(string punchCode, int time)
        {
            PunchCode = punchCode;
            Time = time;
        }
    }
}
