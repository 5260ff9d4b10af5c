/*
 * Merges a batch of phone sign-ups into the courses of the loaded competition. The work runs on a
 * thread-pool task that takes one snapshot of the courses, their competitors and their results. It
 * walks the registrations, collecting competitors to add and competitors to update, each paired
 * with a course name, and hands both lists to the workplace service in a single BatchUpsert call.
 * Sign-ups flagged as Rastilippu persons can update an existing competitor, while other sign-ups
 * are only ever added. A sign-up that matches someone who already has a result is logged and
 * skipped.
 */
using EResults.CardDataManagement;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Rastilippu;
using EResultsLite.Services.Interfaces;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Mobile
{
    public class MobileService : IMobileService
    {
        private readonly IWorkplaceService _competitionStore;
        private readonly ILogger _logger;

        public MobileService(IWorkplaceService competitionStore, ILogger logger)
        {
            _competitionStore = competitionStore;
            _logger = logger;
        }

        /// <summary>
        /// Cancellation is checked before each registration and once more before writing. A
        /// cancelled call writes nothing, because the collected lists are only passed on at the
        /// end. Any exception is logged and swallowed, so the awaiting caller sees normal
        /// completion even when the batch was dropped.
        /// </summary>
        public async Task UpsertMobileRegistrations(IEnumerable<MobileQueueContent> registrations, CancellationToken cancelToken)
        {
            await Task.Run(() =>
            {
                try
                {
                    var competitorsToUpdate = new List<(Competitor competitor, string courseRegistered)>();
                    var competitorsToAdd = new List<(Competitor competitor, string courseRegistered)>();
                    // These lists are taken once before the loop and never refreshed, so each
                    // sign-up is matched only against data that existed when the call began. As a
                    // result, two identical sign-ups in one batch are both treated as new.
                    var courses = _competitionStore.GetCourses().ToList();
                    var competitors = courses.SelectMany(c => c.Competitors).ToList();
                    var results = courses.SelectMany(c => c.Results).ToList();

                    foreach (var registration in registrations)
                    {
                        if (cancelToken.IsCancellationRequested)
                            break;

                        if (registration.IsRastilippuPerson)
                        {
                            bool addNewPerson = false;
                            // paidAmount becomes the paid-amount text of a new
                            // competitor; it fills the slot that an update takes from the
                            // existing PaidAmount.
                            string paidAmount = RastilippuUtils.FormatPaidAmount(registration.PriceInCents / 100.0, registration.PaymentState, registration.AdditionalDetails);
                            // A default DateTime is turned into null, so only a real value marks
                            // the person as started.
                            DateTime? setAsStarted = registration.SetAsStarted == default ? null : (DateTime?)registration.SetAsStarted;

                            // Matching first tries a non-blank SportId. Only when that finds
                            // nobody and the sign-up carries a registration time is the pair of
                            // Name and RegistrationTime tried. For example, a sign-up with a blank
                            // SportId and a blank RegistrationTime never matches and is treated as
                            // new.
                            var existing = competitors.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.SportId) && p.SportId == registration.SportId);
                            if (existing == null && !string.IsNullOrWhiteSpace(registration.RegistrationTime)) existing = competitors.FirstOrDefault(p => p.Name == registration.Name && p.RegistrationTime == registration.RegistrationTime);
                            if (existing == null)
                            {
                                // Results are searched with the same two rules, so someone who has
                                // already finished is not signed up again.
                                var alreadyHasResult = results.FirstOrDefault(r => !string.IsNullOrWhiteSpace(r.Competitor.SportId) && r.Competitor.SportId == registration.SportId);
                                if (alreadyHasResult == null && !string.IsNullOrWhiteSpace(registration.RegistrationTime)) alreadyHasResult = results.FirstOrDefault(r => r.Competitor.Name == registration.Name && r.Competitor.RegistrationTime == registration.RegistrationTime);
                                if (alreadyHasResult == null)
                                {
                                    _logger.Info($"Mobile. Adding Rastilippu person {registration.Name} as new.");
                                    addNewPerson = true;
                                }
                                else
                                    _logger.Info($"Mobile. Rastilippu person {registration.Name} has result. This will be ignored.");
                            }
                            else
                            {
                                // The course name is compared ignoring case, and the course must
                                // be editable. If more than one editable course matched,
                                // SingleOrDefault would throw and the catch below would drop the
                                // whole batch.
                                var course = courses.SingleOrDefault(c => c.Name.Equals(registration.Course, StringComparison.InvariantCultureIgnoreCase) && c.Editable);
                                string courseName = string.Empty;
                                if (course == null)
                                {
                                    _logger.Info($"Mobile. Could not find course {registration.Course}. Won't move Rastilippu person {registration.Name}.");
                                }
                                else
                                {
                                    _logger.Info($"Mobile. Moving Rastilippu person {registration.Name} to course {course.Name}.");
                                    courseName = course.Name;
                                }

                                // The update keeps the competitor's Id, name, phone, identifier,
                                // paid amount, times, creation stamp and SportId. It takes the club, card
                                // number and the NoTime, RentalCard and NoNameToResults flags from
                                // the sign-up. The type also comes from the sign-up unless it is
                                // NotSelected, and an existing non-default start mark wins over
                                // the new one. When no course matched, an empty course name is
                                // passed along.
                                competitorsToUpdate.Add(
                                    (new Competitor(
                                        existing.Id,
                                        existing.Name,
                                        registration.Club,
                                        Convert.ToInt32(registration.CardNo),
                                        registration.NoTime,
                                        registration.RentalCard,
                                        registration.NoNameToResults,
                                        existing.PhoneNumber,
                                        existing.Identifier,
                                        existing.PaidAmount,
                                        existing.RegistrationTime,
                                        existing.StartTime,
                                        existing.AddTime,
                                        registration.GetCompetitorType() == Competitor.Type.Unknown ? existing.CompetitorType : registration.GetCompetitorType(),
                                        existing.SetAsStarted.HasValue && existing.SetAsStarted.Value != default ? existing.SetAsStarted : setAsStarted,
                                        existing.Created,
                                        existing.SportId),
                                    courseName));
                            }
                            // This flag is set only when neither a competitor nor a result matched
                            // above.
                            if (addNewPerson)
                            {
                                var course = courses.SingleOrDefault(c => c.Name.Equals(registration.Course, StringComparison.InvariantCultureIgnoreCase) && c.Editable);
                                string courseRegistered = string.Empty;
                                if (course == null)
                                {
                                    _logger.Info($"Mobile. Could not find course {registration.Course}. Will add Rastilippu person {registration.Name} to unknown course.");
                                }
                                else
                                {
                                    _logger.Info($"Mobile. Adding Rastilippu person {registration.Name} to course {course.Name}.");
                                    courseRegistered = course.Name;
                                }

                                // A new Rastilippu competitor gets a fresh Guid, the formatted
                                // paid amount and the sign-up's registration time and SportId. Its start time
                                // and add time are left null, and Created is the current local
                                // time.
                                competitorsToAdd.Add(
                                    (new Competitor(
                                        Guid.NewGuid(),
                                        registration.Name,
                                        registration.Club,
                                        Convert.ToInt32(registration.CardNo),
                                        registration.NoTime,
                                        registration.RentalCard,
                                        registration.NoNameToResults,
                                        string.Empty,
                                        string.Empty,
                                        paidAmount,
                                        registration.RegistrationTime,
                                        null,
                                        null,
                                        registration.GetCompetitorType(),
                                        setAsStarted,
                                        DateTime.Now,
                                        registration.SportId),
                                    courseRegistered));
                            }
                        }
                        else if (competitors.FirstOrDefault(p => p.IsEqual(registration.Name, registration.Club, registration.CardNo)) == null)
                        {
                            // This branch runs only when no competitor matches by name, club and
                            // card number. A matching competitor is left unchanged here, because
                            // only Rastilippu sign-ups lead to updates.
                            var alreadyHasResult = results.FirstOrDefault(p => p.Competitor.IsEqual(registration.Name, registration.Club, registration.CardNo));
                            if (alreadyHasResult == null)
                            {
                                // An unmatched course name does not stop the add: the competitor
                                // is queued with an empty course name, which the log calls an
                                // unknown course.
                                var course = courses.SingleOrDefault(c => c.Name.Equals(registration.Course, StringComparison.InvariantCultureIgnoreCase) && c.Editable);
                                string courseRegistered = string.Empty;
                                if (course == null)
                                {
                                    _logger.Info($"Mobile. Could not find course {registration.Course}. Will add person {registration.Name} to unknown course.");
                                }
                                else
                                {
                                    _logger.Info($"Mobile. Adding person {registration.Name} to course {course.Name}.");
                                    courseRegistered = course.Name;
                                }

                                // Phone number, identifier, paid amount and registration time are
                                // empty for these sign-ups, and the start mark follows the same
                                // default-to-null rule as the Rastilippu path.
                                competitorsToAdd.Add(
                                    (new Competitor(
                                        Guid.NewGuid(),
                                        registration.Name,
                                        registration.Club,
                                        Convert.ToInt32(registration.CardNo),
                                        registration.NoTime,
                                        registration.RentalCard,
                                        registration.NoNameToResults,
                                        string.Empty,
                                        string.Empty,
                                        string.Empty,
                                        string.Empty,
                                        null,
                                        null,
                                        registration.GetCompetitorType(),
                                        registration.SetAsStarted == default ? null : (DateTime?)registration.SetAsStarted,
                                        DateTime.Now,
                                        registration.SportId),
                                    courseRegistered));
                            }
                            else
                                _logger.Info($"Mobile. Person {registration.Name} has result. This will be ignored.");
                        }
                    }

                    // A cancel that broke out of the loop lands here, and the partly collected
                    // lists are discarded.
                    if (cancelToken.IsCancellationRequested)
                        return;

                    // BatchUpsert is skipped when nothing was collected, so a batch in which every
                    // sign-up was ignored causes no write.
                    if (competitorsToUpdate.Any() || competitorsToAdd.Any())
                    {
                        _competitionStore.BatchUpsert(
                            competitorsToAdd,
                            competitorsToUpdate);
                    }
                }
                catch (Exception e)
                {
                    // The error is only logged and nothing is rethrown.
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                }
            });
        }
    }
}
