/*
 * Writes competition data to files in three formats; each method returns true on success and false
 * after logging any exception. IOF XML is written on a worker thread through an XmlTextWriter and
 * includes only editable courses, while the OGraph applet page and the person list are built as a
 * string on the calling thread and then written asynchronously. Each export reads the courses from
 * the workplace service at call time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using EResultsLite.Common.Logger;
using EResultsLite.Export;
using EResultsLite.Services.Interfaces;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.Services
{
    public class ExportService : IExportService
    {
        private readonly IWorkplaceService _workplaceService;
        private readonly ISplitTimesCalculator _splitTimesCalculator;
        private readonly IResultsCalculator _resultsCalculator;
        private readonly ILogger _logger;

        public ExportService(IWorkplaceService workplaceService, ISplitTimesCalculator splitTimesCalculator,
            IResultsCalculator resultsCalculator, ILogger logger)
        {
            _workplaceService = workplaceService;
            _splitTimesCalculator = splitTimesCalculator;
            _resultsCalculator = resultsCalculator;
            _logger = logger;
        }

        public async Task<bool> ExportAsIofXmlAsync(string filePath)
        {
            try
            {
                // The whole XML write runs inside Task.Run; an exception thrown there surfaces at
                // the await and is caught below.
                await Task.Run(() =>
                {
                    var xmlWriter = new IofXmlWriter(_splitTimesCalculator, _resultsCalculator);
                    // The XmlTextWriter creates or overwrites the file and is disposed when the
                    // write ends or fails.
                    using (var w = new XmlTextWriter(filePath, System.Text.Encoding.UTF8))
                    {
                        xmlWriter.Write(w, _workplaceService.GetCourses().Where(c => c.Editable));
                    }
                });
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                return false;
            }

            return true;
        }

        public async Task<bool> ExportAsOGraphAppletAsync(string filePath)
        {
            try
            {
                var oGraphAppletWriter = new OGraphAppletWriter(_splitTimesCalculator);
                // Unlike the XML export, all courses are passed here, and the page is built in
                // memory before the file is opened.
                var html = oGraphAppletWriter.Write(_workplaceService.GetCourses());

                // append is false, so an existing file is overwritten.
                using (var file = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                {
                    await file.WriteAsync(html);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                return false;
            }

            return true;
        }

        public async Task<bool> ExportPersonListAsync(string filePath)
        {
            try
            {
                var writer = new PersonListWriter();
                // Same pattern as the applet export: all courses, built in memory, then written in
                // UTF-8 over any existing file.
                var personList = writer.Write(_workplaceService.GetCourses());

                using (var file = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                {
                    await file.WriteAsync(personList);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), exception);
                return false;
            }

            return true;
        }
    }
}
