/*
 * Imports the competitor register from the IRMA source or a Lite CSV file, and exports it as
 * semicolon-separated UTF-8 lines. Each import or export creates a new cancellation source kept in
 * fields, which CancelImport cancels, so a cancel applies to the most recently started operation.
 * Both run on the thread pool and return a message: empty when the work finished, or the localized
 * unexpected-error text after an exception from the work has been logged.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EResults.UtilityClasses;
using EResultsLite.Common.Logger;
using EResultsLite.PersonRegister;
using EResultsLite.PersonRegister.ImportHandlers;
using EResultsLite.PersonRegister.Model;
using EResultsLite.PersonRegister.Repository;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services.PersonRegister
{
    public class PersonRegisterImportExportService : IPersonRegisterImportExportService
    {
        private readonly ILogger _logger;
        private readonly IPersonRegisterRepository _repository;
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;

        public PersonRegisterImportExportService(
            ILogger logger,
            IPersonRegisterRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }

        /// <summary>
        /// Only signals the token; the running work stops at its own checks. Clearing the field
        /// makes a second call do nothing.
        /// </summary>
        public void CancelImport()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource = null;
            }
        }

        public async Task<string> ImportAsync(PersonRegisterImportTypes type, string filePath)
        {
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            var error = string.Empty;
            // A cancel during the import surfaces from Wait(_token) as an exception inside the
            // try, so it is logged and also returns the unexpected-error text.
            await Task.Run(() =>
            {
                try
                {
                    DoImport(type, filePath);
                }
                catch (Exception e)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                    error = Resources.UnexpectedError;
                }
            },
            _token);
            return error;
        }

        public async Task<string> ExportAsync(string filePath)
        {
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            // The export keeps its own token, so an import started later does not stop it.
            var token = _token;
            var error = string.Empty;
            // The lambda's bool result is ignored; the error string is the only outcome. A cancel
            // stops before the file is opened or before the next line, leaving any lines already
            // written in the file.
            await Task.Run(async () =>
            {
                try
                {
                    var persons = await _repository.FindAllAsync();
                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }
                    using (var file = new StreamWriter(filePath, false, Encoding.UTF8))
                    {
                        foreach (var person in persons)
                        {
                            if (token.IsCancellationRequested)
                            {
                                return false;
                            }
                            // Fields in order: identifier, card, family name, given name, club,
                            // two empty fields, type, then 1 or 0 for a loan card, each followed
                            // by a semicolon, so every line ends with one.
                            var line = person.Identifier + ";" +
                                       $"{person.Card};" +
                                       $"{Utilities.GetFamilyName(person.Name)};" +
                                       $"{Utilities.GetGivenName(person.Name)};" +
                                       $"{person.ClubName};" +
                                       $";" +
                                       $";" +
                                       $"{ToFileTypeCode((RegisterPerson.PersonType)person.Type)};";
                            line += person.LoanCard ? "1;" : "0;";
                            await file.WriteLineAsync(line);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                    error = Resources.UnexpectedError;
                    return false;
                }
                return true;
            },
            _token);
            return error;
        }

        /// <summary>
        /// The stored person type written as the Lite CSV import reads it back: 1 woman, 2 girl, 3 man,
        /// 4 boy and 0 for any other; the stored numbers differ from these codes.
        /// </summary>
        private static int ToFileTypeCode(RegisterPerson.PersonType type)
        {
            switch (type)
            {
                case RegisterPerson.PersonType.Woman: return 1;
                case RegisterPerson.PersonType.Girl: return 2;
                case RegisterPerson.PersonType.Man: return 3;
                case RegisterPerson.PersonType.Boy: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Each import reads from its source, then hands the clubs and persons to the repository,
        /// and Wait(_token) blocks this thread-pool thread until that step ends or the token is
        /// cancelled. IRMA imports also update clubs already in the register while CSV imports do
        /// not, and the file path is used only for CSV.
        /// </summary>
        private void DoImport(PersonRegisterImportTypes type, string filePath)
        {
            if (type == PersonRegisterImportTypes.Irma)
            {
                new IrmaImportHandler(_logger)
                    .Import(_token)
                    .ContinueWith(task => 
                        _repository.ImportClubsAndPersons(
                            task.Result.Clubs, 
                            task.Result.Persons, 
                            _token, 
                            updateClubs: true), 
                        _token)
                    .Wait(_token);
            }
            if (type == PersonRegisterImportTypes.EResultsLiteCsv)
            {
                new LiteCsvImportHandler(_logger)
                    .Import(filePath, _token)
                    .ContinueWith(task => 
                        _repository.ImportClubsAndPersons(
                            task.Result.Clubs, 
                            task.Result.Persons, 
                            _token,
                            updateClubs: false), 
                        _token)
                    .Wait(_token);
            }
        }
    }
}
