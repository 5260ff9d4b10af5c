/*
 * Writes results for the editable courses to one file. The work runs on a thread-pool task that
 * reads competition data and courses from the workplace service, asks the factory for a writer
 * matching the settings and writes the text it returns as UTF-8. The target path is the settings
 * folder, the final or split file name, and an extension picked by file type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.ResultWriters;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services.Results
{
    public class ResultsWriterService : IResultsWriterService
    {
        private readonly IWorkplaceService _workplaceService;
        private readonly ICreateResultsWriters _resultsWriterFactory;

        public ResultsWriterService(
            IWorkplaceService workplaceService, 
            ICreateResultsWriters resultsWriterFactory)
        {
            _workplaceService = workplaceService;
            _resultsWriterFactory = resultsWriterFactory;
        }

        public async System.Threading.Tasks.Task WriteAsync(ResultWriteSettings settings)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                var competition = _workplaceService.GetCompetitionData();
                // Courses whose Editable flag is false are left out of the written results.
                var courses = _workplaceService.GetCourses().Where(c => c.Editable);
                var results = _resultsWriterFactory.Create(settings).WriteResults(courses, competition, settings);
                // Passing false for append replaces any existing file with the same name.
                using (var sw = new StreamWriter(ResolveFilePath(settings), false, Encoding.UTF8))
                {
                    sw.Write(results);
                }
            });
        }

        private static string ResolveFilePath(ResultWriteSettings settings)
        {
            var filePath = settings.FilePath;
            // Guarantees a backslash between folder and name; for example a folder Results becomes
            // Results\ before the name and extension are added.
            if (!filePath.EndsWith("\\"))
            {
                filePath += "\\";
            }
            switch (settings.File)
            {
                case ResultWriteSettings.FileType.Text:
                    return filePath + ResolveFileName(settings) + ".txt";
                case ResultWriteSettings.FileType.Html:
                    return filePath + ResolveFileName(settings) + ".html";
                case ResultWriteSettings.FileType.Csv:
                    return filePath + ResolveFileName(settings) + ".csv";
                default:
                    // Any file type other than Text, Html or Csv throws, and the exception reaches
                    // the caller awaiting WriteAsync.
                    throw new ArgumentException("invalid filetype");
            }
        }

        private static string ResolveFileName(ResultWriteSettings settings)
        {
            if (settings.Type == ResultWriteSettings.ResultType.Split)
            {
                return settings.SplitResultsFileName;
            }
            return settings.FinalResultsFileName;
        }
    }
}
