/*
 * Reads a local semicolon-separated person file line by line into register persons, with one club
 * built for each person. Lines starting with # are skipped. Every other line is split on ';' and
 * passed to the private Get helpers, and each helper reads one fixed column. A line is dropped
 * and logged if any helper throws, for example because it has too few fields or a non-numeric
 * card, loan card or type. Cancellation stops the reading, and the lists gathered so far are still
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common.Logger;
using EResultsLite.Common.ServerEnvironment;
using EResultsLite.PersonRegister.Model;

namespace EResultsLite.PersonRegister.ImportHandlers
{

    public class LiteCsvImportHandler
    {
        /// <summary>
        /// These are zero-based indexes after the split. Columns 5 and 6 are never read. A line
        /// needs at least nine fields because LoanCardColumn is 8.
        /// </summary>
        private const int IdentifierColumn = 0;
        private const int CardNumberColumn = 1;
        private const int LastNameColumn = 2;
        private const int FirstNameColumn = 3;
        private const int ClubColumn = 4;
        private const int PersonTypeColumn = 7;
        private const int LoanCardColumn = 8;

        private readonly ILogger _logger;

        public LiteCsvImportHandler(ILogger logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// The StreamReader is created outside the per-line try. So a missing or unreadable file
        /// throws out of Import instead of giving empty lists.
        /// </summary>
        public async Task<ImportResults> Import(string filepath, CancellationToken cancellationToken)
        {
            List<RegisterPerson> persons = new List<RegisterPerson>();
            List<RegisterClub> clubs = new List<RegisterClub>();

            using (StreamReader reader = new StreamReader(filepath, Encoding.UTF8))
            {
                string readLine;
                while ((readLine = reader.ReadLine()) != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;


                    if (readLine.StartsWith("#"))
                        continue;

                    string[] lineItems = readLine.Split(';');
                    try
                    {
                        // Every helper runs before Add, so a failing line adds neither a person
                        // nor a club. The persons and clubs lists therefore always have equal
                        // length.
                        RegisterPerson person = new RegisterPerson(GetPersonName(lineItems), GetClubName(lineItems), GetCard(lineItems), GetLoanCard(lineItems), GetPersonType(lineItems), GetPersonIdentifier(lineItems));
                        persons.Add(person);

                        // The club name fills both name arguments, and the last two arguments are
                        // empty. There is no duplicate check, so three people from one club give
                        // three club entries.
                        RegisterClub club = new RegisterClub(GetClubName(lineItems), GetClubName(lineItems), string.Empty, string.Empty);
                        clubs.Add(club);

                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Skipped a person register line that could not be read", ex);
                    }
                }
            }

            // This is the only await in the method. All of the reading above runs synchronously on
            // the calling thread.
            await Task.Delay(1);

            DateTime d = DateTime.Now;
            return new ImportResults(PersonRegisterImportTypes.Irma, string.Format("{0}.{1}.{2}", d.Day, d.Month, d.Year), string.Empty, persons, clubs);
        }

        /// <summary>
        /// The file's codes map as 1 Woman, 2 Girl, 3 Man, 4 Boy, and any other number gives
        /// Unknown. For example, code 1 becomes Woman, which is stored as 4. A blank field gives
        /// Unknown, but non-numeric text throws and drops the line.
        /// </summary>
        private RegisterPerson.PersonType GetPersonType(string[] items)
        {
            if (string.IsNullOrWhiteSpace(items[PersonTypeColumn]))
                return RegisterPerson.PersonType.Unknown;

            switch (int.Parse(items[PersonTypeColumn]))
            {
                case 1:
                    return RegisterPerson.PersonType.Woman;
                case 2:
                    return RegisterPerson.PersonType.Girl;
                case 3:
                    return RegisterPerson.PersonType.Man;
                case 4:
                    return RegisterPerson.PersonType.Boy;
                case 0:
                default:
                    return RegisterPerson.PersonType.Unknown;
            }
        }

        private int GetCard(string[] items)
        {
            return int.Parse(items[CardNumberColumn]);
        }

        private bool GetLoanCard(string[] items)
        {
            // Only the exact value 1 means a loan card, so 0 or 2 both give false. An empty or
            // non-numeric field throws, and the line is dropped.
            return int.Parse(items[LoanCardColumn]) == 1 ? true : false;
        }

        private string GetClubName(string[] items)
        {
            return items[ClubColumn];
        }

        private string GetPersonName(string[] items)
        {
            // Produces "Last First" with one space, even if one of the parts is empty.
            return items[LastNameColumn] + " " + items[FirstNameColumn];
        }

        private string GetPersonIdentifier(string[] items)
        {
            // A whitespace-only identifier is normalised to an empty string.
            if (!string.IsNullOrWhiteSpace(items[IdentifierColumn]))
                return items[IdentifierColumn];

            return string.Empty;
        }

    }
}
