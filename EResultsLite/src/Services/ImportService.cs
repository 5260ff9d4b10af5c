/*
 * Starts person-list and IOF course imports by building a fresh importer for each call, giving it
 * the services and logger it needs, and passing its bool result straight back.
 */
using System.Threading.Tasks;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Import;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services
{
    public class ImportService : IImportService
    {
        private readonly IPersonService _personService;
        private readonly ICoursesService _coursesService;
        private readonly ITransactionService _transactionService;
        private readonly ILogger _logger;

        public ImportService(IPersonService personService, ICoursesService coursesService, ITransactionService transactionService, ILogger logger)
        {
            _personService = personService;
            _coursesService = coursesService;
            _transactionService = transactionService;
            _logger = logger;
        }

        public async Task<bool> ImportPersonListAsync(string filePath)
        {
            var importer = new PersonListImporter(_personService, _coursesService, _transactionService, _logger);
            return await importer.ImportAsync(filePath);
        }

        /// <summary>
        /// finishLineControl goes to the course importer unchanged, and null is allowed by its
        /// type.
        /// </summary>
        public async Task<bool> ImportCoursesAsync(string filePath, int? finishLineControl)
        {
            var importer = new IofCoursesImporter(_coursesService, _transactionService, _logger);
            return await importer.ImportAsync(filePath, finishLineControl);
        }
    }
}
