using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using System.Collections.Generic;
using System.Text;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters.SplitResults
{
    public class SplitResultsCsvWriter : SplitResultsWriterBase, IResultsWriter
    {
        public SplitResultsCsvWriter(ISplitTimesCalculator splitTimesCalculator) : base(splitTimesCalculator)
        {
        }

        public string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings)
        {
            return string.Empty;
        }

        protected override string PositionEnd(int position)
        {
            return string.Empty;
        }

        protected override string PositionStart(int position)
        {
            return string.Empty;
        }

        protected override void RowEnd(StringBuilder resultText)
        {
        }

        protected override void RowStart(StringBuilder resultText, bool evenRow)
        {
        }
    }
}
