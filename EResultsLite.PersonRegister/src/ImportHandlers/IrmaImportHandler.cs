/*
 * Downloads the national ranking list and the club list as two CSV files into a downloaded folder
 * under the application base directory, then parses them into register clubs and persons. Import
 * first deletes copies from an earlier run and hands both downloads to Downloader together. Only
 * when Downloader reports success does it read the clubs and then the persons. Each reader skips
 * the first line, drops malformed lines silently and stops early on cancellation, returning what
 * it has so far. Any exception in Import is logged, and like a failed download it yields null
 * instead of a result.
 */
using EResultsLite.Common.Logger;
using EResultsLite.Common.ServerEnvironment;
using EResultsLite.PersonRegister.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.PersonRegister.ImportHandlers
{
    public class IrmaImportHandler
    {
        public delegate void EventSaveCompleted(ImportResults importInformation);

        private readonly ILogger _logger;

        /// <summary>
        /// Import appends the query "?laji=S" to rankiUrl, while clubsUrl is used as it stands.
        /// </summary>
        private static string rankiUrl => ServerAddresses.IrmaBaseUrl + "/haku/valiranki";
        private static string clubsUrl => ServerAddresses.IrmaBaseUrl + "/haku/seurat";

        /// <summary>
        /// This nationality is given to every club read from the club list.
        /// </summary>
        public const string NATIONALITY_FINLAND = "Fin";

        /// <summary>
        /// These are zero-based field indexes after splitting a line on ';'. Indexes 0 to 6 and 8
        /// apply to the ranking file, and the COLUMN_CLUBS ones apply to the club file.
        /// </summary>
        private const int COLUMN_LICENSE = 0;
        private const int COLUMN_FIRSTNAME = 1;
        private const int COLUMN_SURNAME = 2;
        private const int COLUMN_GENDER = 3;
        private const int COLUMN_BIRTHYEAR = 4;
        private const int COLUMN_CLUBNAME = 5;
        private const int COLUMN_RANKING_POINTS = 6;
        private const int COLUMN_CLUBS_FULL_NAME = 0;
        private const int COLUMN_CLUBS_SHORT_NAME = 1;
        private const int COLUMN_CLUBS_AREA = 2;
        private const int COLUMN_CARD = 8;

        public IrmaImportHandler(ILogger logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// Returns null when the download reports failure or when any step throws. Callers must
        /// check for null before reading Persons or Clubs.
        /// </summary>
        public async Task<ImportResults> Import(CancellationToken cancellationToken)
        {
            ImportResults importResults = null;

            try
            {
                string downloadSaveFilePath = AppDomain.CurrentDomain.BaseDirectory + "downloaded\\";
                if (!Directory.Exists(downloadSaveFilePath))
                    Directory.CreateDirectory(downloadSaveFilePath);

                string downloadIrmaFullUrl = rankiUrl + "?laji=S";
                // TryDeleteFile swallows every error, so a missing file or a locked one does not
                // stop the import.
                TryDeleteFile(downloadSaveFilePath + "valiranki.csv");
                TryDeleteFile(downloadSaveFilePath + "seurat.csv");
                List<DownloadProperties> properties = new List<DownloadProperties> { new DownloadProperties(downloadIrmaFullUrl, downloadSaveFilePath + "valiranki.csv"), new DownloadProperties(clubsUrl, downloadSaveFilePath + "seurat.csv") };

                bool result = await Downloader.DownloadMultipleFilesAsync(properties, cancellationToken);

                if (result)
                {
                    List<RegisterClub> clubs = ReadClubs(downloadSaveFilePath, cancellationToken);
                    List<RegisterPerson> persons = ReadPersons(downloadSaveFilePath, cancellationToken, out string infoText);

                    DateTime d = DateTime.Now;

                    // InfoText comes from the header line of the ranking file. The date is
                    // unpadded day.month.year from the local clock.
                    importResults = new ImportResults(PersonRegisterImportTypes.Irma, string.Format("{0}.{1}.{2}", d.Day, d.Month, d.Year), infoText, persons, clubs);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }

            return importResults;
        }

        /// <summary>
        /// The first physical line is a header and is skipped. Each later non-blank line needs at
        /// least three fields, or the IndexOutOfRangeException is swallowed and the line dropped.
        /// Lines with an empty short name are ignored. Contains uses RegisterClub's equality and
        /// scans the whole list for each line.
        /// </summary>
        private static List<RegisterClub> ReadClubs(string downloadSaveFilePath, CancellationToken cancellationToken)
        {
            List<RegisterClub> clubs = new List<RegisterClub>();

            using (StreamReader reader = new StreamReader(downloadSaveFilePath + "seurat.csv", Encoding.UTF8))
            {
                int i = 0;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // The counter rises before the blank check, so the header is always the first
                    // physical line, even if it is blank.
                    i++;
                    if (i == 1)
                        continue;
                    line = line.Trim();
                    if (!"".Equals(line))
                    {
                        try
                        {
                            string[] lineArray = line.Split(';');

                            string shortName = lineArray[COLUMN_CLUBS_SHORT_NAME];
                            string longName = lineArray[COLUMN_CLUBS_FULL_NAME];
                            string area = lineArray[COLUMN_CLUBS_AREA];

                            if (shortName.Length > 0)
                            {
                                RegisterClub club = new RegisterClub(shortName, longName, area, NATIONALITY_FINLAND);

                                if (!clubs.Contains(club))
                                    clubs.Add(club);
                            }
                        }
                        catch { }
                    }
                }
            }
            return clubs;
        }

        /// <summary>
        /// A header "A;B;C" gives informationText "B - A C". Each data row needs six fields,
        /// because the highest required index is 5. The card is read only when a ninth field
        /// exists, and a missing or unparsable card stays 0. Loan card is always false here and the
        /// identifier is empty.
        /// </summary>
        private static List<RegisterPerson> ReadPersons(string downloadSaveFilePath, CancellationToken cancellationToken, out string informationText)
        {
            List<RegisterPerson> persons = new List<RegisterPerson>();
            informationText = "";

            using (StreamReader reader = new StreamReader(downloadSaveFilePath + "valiranki.csv", Encoding.UTF8))
            {
                int lineCount = 0;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // The count is taken before the blank check. If the first line is blank,
                    // informationText stays empty and no later line is used as the header.
                    lineCount++;
                    line = line.Trim();
                    if (!"".Equals(line))
                    {
                        try
                        {
                            string[] lineArray = line.Split(';');

                            if (lineCount == 1)
                            {
                                informationText = string.Format("{0} - {1} {2}", lineArray[1], lineArray[0], lineArray[2]);
                            }
                            else
                            {
                                string clubName = lineArray[COLUMN_CLUBNAME];
                                int card = 0;

                                if (lineArray.Length > COLUMN_CARD)
                                {
                                    int.TryParse(lineArray[COLUMN_CARD], out card);
                                }

                                RegisterPerson.PersonType type = GetPersontype(lineArray[COLUMN_BIRTHYEAR], lineArray[COLUMN_GENDER]);

                                // The name is built as "Surname Firstname", matching the order
                                // used by the CSV import.
                                RegisterPerson person = new RegisterPerson(lineArray[COLUMN_SURNAME] + " " + lineArray[COLUMN_FIRSTNAME], clubName, card, false, type, string.Empty);
                                persons.Add(person);
                            }
                        }
                        catch { }
                    }
                }
            }
            return persons;
        }

        /// <summary>
        /// Age is the calendar-year difference only, so a person born 18 years before the current
        /// year counts as adult even before their birthday. An unparsable year leaves birthYear 0,
        /// which makes age the current year and so classes the person as adult. The first letter of
        /// gender, ignoring case, decides the result: 'h' gives Man or Boy, 'd' gives Woman or
        /// Girl, and anything else gives Unknown. An empty gender throws at [0], and ReadPersons
        /// catches this and drops the row.
        /// </summary>
        private static RegisterPerson.PersonType GetPersontype(string birthYearAsString, string gender)
        {
            RegisterPerson.PersonType type = RegisterPerson.PersonType.Unknown;

            int birthYear = 0;
            int.TryParse(birthYearAsString, out birthYear);
            int age = DateTime.Now.Year - birthYear;
            if (gender.ToLower()[0] == 'h')
            {
                if (age >= 18)
                    type = RegisterPerson.PersonType.Man;
                else
                    type = RegisterPerson.PersonType.Boy;
            }
            else if (gender.ToLower()[0] == 'd')
            {
                if (age >= 18)
                    type = RegisterPerson.PersonType.Woman;
                else
                    type = RegisterPerson.PersonType.Girl;
            }

            return type;
        }

        private static void TryDeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch { }
        }
    }
}
