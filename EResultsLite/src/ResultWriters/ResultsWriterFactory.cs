/*
 * Chooses and builds the result writer for a settings object. Create switches on the result type,
 * and for final and split results a second switch on the file type picks the text, HTML or CSV
 * writer. Every writer it creates shares the two calculators passed to the constructor. Each
 * Create call returns a new writer instance, so per-writer state such as row striping starts
 * fresh.
 */
using EResultsLite.DTO;
using EResultsLite.ResultWriters.FinalResults;
using EResultsLite.ResultWriters.PressResults;
using EResultsLite.ResultWriters.SplitResults;
using EResultsLite.Services.Interfaces;
using System;

namespace EResultsLite.ResultWriters
{
    public class ResultsWriterFactory : ICreateResultsWriters
    {
        private readonly IResultsCalculator _resultsCalculator;
        private readonly ISplitTimesCalculator _splitTimesCalculator;

        public ResultsWriterFactory(
            IResultsCalculator resultsCalculator,
            ISplitTimesCalculator splitTimesCalculator)
        {
            _resultsCalculator = resultsCalculator;
            _splitTimesCalculator = splitTimesCalculator;
        }

        public IResultsWriter Create(ResultWriteSettings settings)
        {
            switch (settings.Type)
            {
                case ResultWriteSettings.ResultType.Press:
                    // Press results have only a text writer, so settings.File is ignored here.
                    return new PressResultsTextWriter(_resultsCalculator);
                case ResultWriteSettings.ResultType.Final:
                    return ResolveFinalResultWriter(settings.File);
                case ResultWriteSettings.ResultType.Split:
                    return ResolveSplitResultWriter(settings.File);
                default:
                    // An unknown result type throws ArgumentException, while an unknown file type
                    // in the methods below throws a plain Exception.
                    throw new ArgumentException("Invalid result type");
            }
        }

        private IResultsWriter ResolveSplitResultWriter(ResultWriteSettings.FileType file)
        {
            switch (file)
            {
                case ResultWriteSettings.FileType.Text:
                    return new SplitResultsTextWriter(_splitTimesCalculator);
                case ResultWriteSettings.FileType.Html:
                    return new SplitResultsHtmlWriter(_splitTimesCalculator);
                case ResultWriteSettings.FileType.Csv:
                    return new SplitResultsCsvWriter(_splitTimesCalculator);
                default:
                    throw new Exception("Invalid file type");
            }
        }

        private IResultsWriter ResolveFinalResultWriter(ResultWriteSettings.FileType file)
        {
            switch (file)
            {
                case ResultWriteSettings.FileType.Text:
                    return new FinalResultsTextWriter(_resultsCalculator);
                case ResultWriteSettings.FileType.Html:
                    return new FinalResultsHtmlWriter(_resultsCalculator);
                case ResultWriteSettings.FileType.Csv:
                    return new FinalResultsCsvWriter(_resultsCalculator);
                default:
                    throw new Exception("Invalid file type");
            }
        }
    }
}
