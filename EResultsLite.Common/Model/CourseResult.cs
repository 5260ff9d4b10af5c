/*
 * A competitor together with the result read for them on a course.
 */
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class CourseResult
    {
        [DataMember] public Competitor Competitor { get; private set; }
        [DataMember] public Result Result { get; private set; }

        public CourseResult(Competitor competitor, Result result)
        {
            Competitor = competitor;
            Result = result;
        }
    }
}
