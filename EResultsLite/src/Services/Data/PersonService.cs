/*
 * Keeps the competitors held by the workplace service in step with the UI's Person objects, in
 * both directions. Reads call _workplaceService.GetCourses() again on every call and turn each
 * Competitor or CourseResult into a Person, which carries its course's name and order number.
 * Writes go the other way: a Person is rebuilt as a Competitor by CreateCompetitor, or an existing
 * Competitor is copied field by field with one value changed. The async methods run the
 * synchronous workplace calls inside Task.Run. Of all the methods, only
 * SetStartTimeToAllPersonsOfCourseAsync wraps its writes in a transaction.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;
using EResultsLite.Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static EResultsLite.Common.Model.Result;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.Services.Data
{
    public class PersonService : IPersonService
    {
        private readonly IWorkplaceService _workplaceService;
        private readonly ITransactionService _transactionService;
        private readonly ILogger _logger;

        public PersonService(IWorkplaceService workplaceService, ITransactionService transactionService, ILogger logger)
        {
            _workplaceService = workplaceService;
            _transactionService = transactionService;
            _logger = logger;
        }

        public int GetPersonsCount()
        {
            // Counts only entries in each course's Competitors list, so people stored only in a
            // course's Results are not included.
            return _workplaceService.GetCourses().SelectMany(c => c.Competitors).Count();
        }

        public IList<Person> GetPersons()
        {
            List<Person> persons = new List<Person>();

            _workplaceService.GetCourses().ToList().ForEach(c =>
            {
                // Entries in Competitors have no result yet, so each Person gets a null status and
                // a time of 0. GetCourseName(Course) shows Resources.UnknownCourseName for a
                // non-editable course.
                persons.AddRange(c.Competitors.Select(p => new Person(p, GetCourseName(c), null, 0, c.OrderNumber)));
            });

            return persons;
        }

        public async Task<bool> AddPersonToCourseAsync(Person addPerson, DTO.Course course)
        {
            // Stays true whenever the await completes; a failure inside Task.Run comes back as an
            // exception from the await, not as false.
            bool success = true;

            await Task.Run(() =>
            {
                // The Id is set on the caller's Person before CreateCompetitor copies it, so the
                // caller's object also holds the new Guid afterwards.
                addPerson.Id = Guid.NewGuid();
                var competitor = CreateCompetitor(addPerson);

                string courseName = course.Name;

                // A non-editable course is replaced by the workplace's one non-editable course.
                // Single throws if there is no such course or more than one.
                if (!course.Editable)
                {
                    courseName = _workplaceService.GetCourses().Single(c => !c.Editable).Name;
                }

                _workplaceService.AddCompetitorToCourse(competitor, courseName);
            });

            return success;
        }

        public async Task SetStartTimeToAllPersonsOfCourseAsync(Guid personId, string startTime)
        {
            // If the body throws, the catch rolls back; the using block then disposes the
            // transaction in every case.
            using (_transactionService.BeginTransaction())
            {
                try
                {
                    await Task.Run(() =>
                    {
                        // Searches only Competitors, not Results. SingleOrDefault throws if the id
                        // appears in more than one course.
                        var course = _workplaceService.GetCourses().SingleOrDefault(c => c.Competitors.Any(p => p.Id == personId));

                        if (course != null)
                        {
                            // The competitor named by personId is skipped, so its own start time
                            // is not changed here. Every other field is copied unchanged and only
                            // the start time is replaced.
                            foreach (var p in course.Competitors.Where(p => p.Id != personId))
                            {
                                _workplaceService.UpdateCompetitor(
                                    new Competitor(
                                        p.Id,
                                        p.Name,
                                        p.Club,
                                        p.Card,
                                        p.NoTime,
                                        p.LoanCard,
                                        p.NoNameInResults,
                                        p.PhoneNumber,
                                        p.Identifier,
                                        p.PaidAmount,
                                        p.RegistrationTime,
                                        TimeHelper.ToTimeOrNull(startTime),
                                        p.AddTime,
                                        p.CompetitorType,
                                        p.SetAsStarted,
                                        p.Created));
                            }

                            // Commits only when a course was found. If none matches, the
                            // transaction is disposed without a commit or a rollback.
                            _transactionService.Commit();
                        }
                    });
                }
                catch (Exception)
                {
                    _transactionService.Rollback();

                    // A bare throw rethrows the original exception with its stack trace after the
                    // rollback.
                    throw;
                }
            }
        }

        public async Task<bool> DeletePersonAsync(Person person)
        {
            bool success = true;

            await Task.Run(() =>
            {
                // Deletion goes by Id alone; the other fields of the Person are not read.
                _workplaceService.DeleteCompetitor(person.Id);
            });

            return success;
        }

        public void MovePersonToCourse(Person person, DTO.Course course)
        {
            // Builds a Course model from the DTO's Id, Name and Editable, then hands it to the
            // workplace service together with the person's Id.
            _workplaceService.MoveCompetitorToCourse(person.Id, new Course(course.Id, course.Name, course.Editable));
        }

        /// <summary>
        /// Returns the message for the first check that fails, in this order: name, start time,
        /// result time. An empty string means every check passed.
        /// </summary>
        public string Validate(Person currentPerson, bool verifyResultTime)
        {
            if (string.IsNullOrWhiteSpace(currentPerson.Name))
            {
                return Resources.EnterCompetitorName;
            }

            // The start time is optional: a blank value passes, and only non-blank text has to be
            // a valid time.
            if (!string.IsNullOrWhiteSpace(currentPerson.StartTime)
                && !TimeHelper.IsValidTime(currentPerson.StartTime))
            {
                return Resources.InvalidStartTime;
            }

            // The result time is checked only when the caller asks for it, and a blank result time
            // is not skipped here.
            if (verifyResultTime && !TimeHelper.IsValidResultTime(currentPerson.ResultTime))
            {
                return Resources.InvalidTime;
            }

            return string.Empty;
        }

        public void UpdatePerson(Person person)
        {
            // Replaces every field of the stored competitor that has the same Id with the values
            // taken from the Person.
            _workplaceService.UpdateCompetitor(CreateCompetitor(person));
        }

        public async Task DeleteRegistrees()
        {
            await Task.Run(() =>
            {
                // A registree is a competitor with a registration time and no SetAsStarted value.
                // Entries in Results are never touched.
                var registrees = _workplaceService.GetCourses()
                                                  .SelectMany(c => c.Competitors)
                                                  .Where(c =>  !string.IsNullOrWhiteSpace(c.RegistrationTime) && !c.SetAsStarted.HasValue)
                                                  .ToList();

                _workplaceService.BatchDelete(registrees);
            });
        }

        public async Task UpsertSPRegistrations(List<SPRegistration> registrations)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Both lists are gathered first and then written in one BatchUpsert call after
                    // the loop.
                    var updateList = new List<(Competitor, string)>();
                    var insertList = new List<(Competitor, string)>();

                    foreach (var registration in registrations)
                    {
                        var isNew = false;
                        // A registration is matched by the "LastName FirstName" text plus its
                        // registration time, formatted as "d.M.yyyy H.mm.ss" (no leading zero on
                        // day, month or hour). Stored values must match this exact text.
                        string name = registration.LastName + " " + registration.FirstName;
                        string registrationTime = registration.RegistrationTime.ToString("d.M.yyyy H.mm.ss");
                        string paidAmount = RastilippuUtils.FormatPaidAmount(registration.PaymentAmount, registration.PaymentStatus, registration.PaymentType);

                        // Lookups see only stored data. Two identical registrations in one call
                        // therefore both end up in insertList.
                        var existingCompetitor = _workplaceService.GetCourses()
                                                                  .SelectMany(c => c.Competitors)
                                                                  .FirstOrDefault(p => p.Name == name && p.RegistrationTime == registrationTime);
                        
                        if (existingCompetitor is null)
                        {
                            // A registration that already has a result is neither inserted nor
                            // updated, even if its payment has changed.
                            var existingResult = _workplaceService.GetCourses()
                                                                  .SelectMany(c => c.Results)
                                                                  .FirstOrDefault(r => r.Competitor.Name == name && r.Competitor.RegistrationTime == registrationTime);

                            if (existingResult is null)
                            {
                                isNew = true;
                            }
                        }
                        else if (existingCompetitor.PaidAmount != paidAmount)
                        {
                            updateList.Add((new Competitor(
                                                existingCompetitor.Id,
                                                existingCompetitor.Name,
                                                existingCompetitor.Club,
                                                existingCompetitor.Card,
                                                existingCompetitor.NoTime,
                                                existingCompetitor.LoanCard,
                                                existingCompetitor.NoNameInResults,
                                                existingCompetitor.PhoneNumber,
                                                existingCompetitor.Identifier,
                                                paidAmount,
                                                existingCompetitor.RegistrationTime,
                                                existingCompetitor.StartTime,
                                                existingCompetitor.AddTime,
                                                existingCompetitor.CompetitorType,
                                                existingCompetitor.SetAsStarted,
                                                existingCompetitor.Created,
                                                existingCompetitor.SportId),
                                            string.Empty));
                        }

                        if (isNew)
                        {
                            // An EmitNumber that is not numeric, such as an empty string, is
                            // stored as card 0.
                            if (!int.TryParse(registration.EmitNumber, out int emitNumber))
                            {
                                emitNumber = 0;
                            }

                            // The new competitor has an empty club, phone number and identifier,
                            // both flags false, no start or add time and no SetAsStarted value. It
                            // is marked Competitor.Type.Unknown, with Created set to
                            // the local current time.
                            var newCompetitor = new Competitor(
                                                    Guid.NewGuid(),
                                                    name,
                                                    string.Empty,
                                                    emitNumber,
                                                    false,
                                                    registration.RentalEmit,
                                                    false,
                                                    string.Empty,
                                                    string.Empty,
                                                    paidAmount,
                                                    registrationTime,
                                                    null,
                                                    null,
                                                    Competitor.Type.Unknown,
                                                    null,
                                                    DateTime.Now);

                            insertList.Add((newCompetitor, string.Empty));
                        }
                    }

                    // The workplace is not called at all when no registration needs an insert or
                    // an update.
                    if (insertList.Any() || updateList.Any())
                    {
                        _workplaceService.BatchUpsert(insertList, updateList);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so the awaiting caller sees success.
                    // A failure before BatchUpsert leaves nothing written.
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                }
            });
        }

        public IEnumerable<Person> FindRegistered(int cardNumber)
        {
            // The course list is built once with ToList, so GetPerson resolves course names from
            // the same snapshot.
            var courses = _workplaceService.GetCourses().ToList();

            var persons = courses
                .SelectMany(c => c.Competitors)
                .Where(p => p.Card == cardNumber && !string.IsNullOrWhiteSpace(p.RegistrationTime))
                .Select(c => GetPerson(c, courses))
                .ToList();

            return persons;
        }

        public IEnumerable<Person> FindRegistered(string like)
        {
            // A null or whitespace search returns nothing, not every person.
            if (string.IsNullOrWhiteSpace(like))
            {
                return Enumerable.Empty<Person>();
            }


            var courses = _workplaceService.GetCourses().ToList();

            var persons = courses
                .SelectMany(c => c.Competitors)
                .Where(p => p.Name.ToLower().Contains(like.ToLower()) && !string.IsNullOrWhiteSpace(p.RegistrationTime))
                .Select(c => GetPerson(c, courses))
                .ToList();

            return persons;
        }

        /// <summary>
        /// Finds the specified person by its card number. Searches both competitor and course places
        /// </summary>
        public IEnumerable<Person> Find(int cardNumber)
        {
            var courses = _workplaceService.GetCourses().ToList();

            // Matches from Competitors are listed first, each with a null status and a time of 0.
            // Matches from Results follow with their status and time, and there is no
            // de-duplication between the two lists.
            var personsInearlyReservations = courses
                .SelectMany(c => c.Competitors)
                .Where(p => p.Card == cardNumber)
                .Select(c => GetPerson(c, courses))
                .ToList();

            var personsInCompetition = courses
                .SelectMany(c => c.Results)
                .Where(r => r.Competitor.Card == cardNumber)
                .Select(c => GetPerson(c, courses))
                .ToList();

            personsInearlyReservations.AddRange(personsInCompetition);

            return personsInearlyReservations;
        }

        private Person GetPerson(Competitor c, IEnumerable<Course> courses)
        {
            // Throws if the competitor's Id is found in no course or in more than one.
            GetCourseNameAndOrder(c.Id, courses, out string courseName, out int courseOrder);

            return new Person(c, courseName, null, 0, courseOrder);
        }

        private Person GetPerson(CourseResult c, IEnumerable<Course> courses)
        {
            GetCourseNameAndOrder(c.Competitor.Id, courses, out string courseName, out int courseOrder);

            return new Person(c.Competitor, courseName, c.Result.Status, c.Result.Time, courseOrder);
        }

        /// <summary>
        /// A course matches if the Id is in its Competitors or its Results. A non-editable course
        /// gives an empty name here, whereas GetCourseName(Course) gives
        /// Resources.UnknownCourseName.
        /// </summary>
        private void GetCourseNameAndOrder(Guid competitorId, IEnumerable<Course> courses, out string courseName, out int courseOrder)
        {
            var course = courses.Single(c =>
                c.Competitors.Any(p => p.Id == competitorId) || c.Results.Any(p => p.Competitor.Id == competitorId));

            courseOrder = course.OrderNumber;

            if (course.Editable)
            {
                courseName = course.Name;
            }
            else
            {
                courseName = string.Empty;
            }
        }

        /// <summary>
        /// Same course lookup and empty-name rule as GetCourseNameAndOrder, but without the order
        /// number.
        /// </summary>
        private string GetCourseName(Guid competitorId, IEnumerable<Course> courses)
        {
            var course = courses.Single(c =>
                c.Competitors.Any(p => p.Id == competitorId) || c.Results.Any(p => p.Competitor.Id == competitorId));

            if (!course.Editable)
            {
                return string.Empty;
            }
            else
            {
                return course.Name;
            }
        }

        private string GetCourseName(Course course)
        {
            if (!course.Editable)
            {
                return Resources.UnknownCourseName;
            }
            else
            {
                return course.Name;
            }
        }

        /// <summary>
        /// Copies PersonIdentifier into the identifier and PersonAddTime into the add time. The
        /// start time text goes through TimeHelper.ToTimeOrNull.
        /// </summary>
        private static Competitor CreateCompetitor(Person person)
        {
            return new Competitor(
                person.Id,
                person.Name,
                person.Club,
                person.Card,
                person.NoTime,
                person.LoanCard,
                person.NoNameInResults,
                person.PhoneNumber,
                person.PersonIdentifier,
                person.PaidAmount,
                person.RegistrationTime,
                TimeHelper.ToTimeOrNull(person.StartTime),
                person.PersonAddTime,
                person.Type,
                person.SetAsStarted,
                person.Created);
        }
    }
}
