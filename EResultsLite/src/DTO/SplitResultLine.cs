/*
 * A competitor's line in the split results of a course: the ranked person and a split result for
 * each control in order.
 */
using System.Collections.Generic;

namespace EResultsLite.DTO
{
    public class SplitResultLine
    {
        public Person Person { get; set; }
        public IEnumerable<SplitResult> SplitResults { get; set; }
    }
}
