/*
 * Imports participants from a delimited text file laid out as in the comment above the class,
 * placing each one on a course inside a single transaction. ImportAsync reads the file line by
 * line, builds a Person from each usable line and awaits AddPersonAsync. AddPersonAsync picks or
 * creates the course before handing the person to the person service. Any exception rolls back
 * every person added so far and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;

namespace EResultsLite.Import
{
    /*
     * designed data file:
     * 
     * columns are semicolon separated containing:
     * 
     * 0. card identifier number
     * 1. course
     * 2. name
     * 3. club
     * 4. start time HH:MM
     * 5. loan card: 0 = no 1 = yes
     * 6. identifier (volatile)
     * 
     * all columns can be left blank except Name
     * 
     */

    public class PersonListImporter
    {
        /// <summary>
        /// These are the column positions in each line; a line needs at least ColumnCount cells,
        /// even if the later ones are empty.
        /// </summary>
        private const int CardColumn = 0, CourseColumn = 1, NameColumn = 2, ClubColumn = 3,
                         StartColumn = 4, LoanCardColumn = 5, IdentifierColumn = 6, ColumnCount = 7;

        private readonly IPersonService _personService;
        private readonly ICoursesService _coursesService;
        private readonly ITransactionService _transactionService;
        private readonly ILogger _logger;

        public PersonListImporter(IPersonService personService,
                                  ICoursesService coursesService,
                                  ITransactionService transactionService,
                                  ILogger logger)
        {
            _personService = personService;
            _coursesService = coursesService;
            _transactionService = transactionService;
            _logger = logger;
        }

        public async Task<bool> ImportAsync(string filePath)
        {
            using (var _ = _transactionService.BeginTransaction())
            {
                try
                {
                    using (var file = new StreamReader(filePath, System.Text.Encoding.UTF8))
                    {
                        string line;

                        while ((line = file.ReadLine()) != null)
                        {
                            // Lines whose trimmed text starts with the comment marker are skipped,
                            // as are lines with too few cells, such as empty lines.
                            if (!line.Trim().StartsWith(Constants.DataTransferFileCommentMarker.ToString()))
                            {
                                Person personToSave = new Person();
                                var cells = line.Split(Constants.DataTransferFileColumnDelimiter);

                                if (cells.Length >= ColumnCount)
                                {
                                    // An unparsable or empty card cell leaves Card at its default.
                                    if (int.TryParse(cells[CardColumn], out int cardNumber))
                                    {
                                        personToSave.Card = cardNumber;
                                    }

                                    personToSave.Course = cells[CourseColumn];
                                    personToSave.Name = cells[NameColumn];

                                    // A blank name drops the line without error; all other cells
                                    // may be empty.
                                    if (!string.IsNullOrWhiteSpace(personToSave.Name))
                                    {
                                        personToSave.Club = cells[ClubColumn];
                                        personToSave.StartTime = TimeHelper.VerifyAsValidTimeOrReturnEmpty(cells[StartColumn]);
                                        // Only the exact text "1" marks a loan card; "yes" or " 1"
                                        // do not.
                                        personToSave.LoanCard = cells[LoanCardColumn] == "1";

                                        // Persons are stored one at a time in file order, so a
                                        // failure on a later line also undoes earlier ones through
                                        // the rollback below.
                                        await AddPersonAsync(personToSave);
                                    }
                                }
                            }
                        }
                    }

                    _transactionService.Commit();
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                    _transactionService.Rollback();
                    return false;
                }

                return true;
            }
        }

        private async Task AddPersonAsync(Person person)
        {
            if (string.IsNullOrWhiteSpace(person.Course))
            {
                // A blank course places the person on the one course that is not editable. Single
                // throws if there are none or several, which rolls the import back.
                Course defaultCourse = _coursesService.GetCourses().Single(c => c.Editable == false);
                await _personService.AddPersonToCourseAsync(person, defaultCourse);
            }
            else
            {
                // The course text is used as written, without trimming, to look the course up. An
                // unknown name creates a new course, and an existing one is passed as a copy.
                var course = _coursesService.GetCourse(person.Course);
                Course newCourse;
                if (course == null)
                {
                    newCourse = _coursesService.CreateNewCourse(person.Course);
                }
                else
                {
                    newCourse = new Course(course);
                }

                await _personService.AddPersonToCourseAsync(person, newCourse);
            }
        }
    }
}
