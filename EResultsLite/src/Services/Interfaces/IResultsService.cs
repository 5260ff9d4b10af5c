/*
 * Declares the result operations the rest of the program calls: counting and loading results,
 * creating, deleting and recalculating them, moving results between courses, editing punches and
 * statuses, and reading split times and plugin summaries. It also defines an exception type that
 * carries a failure inside a result update transaction together with its cause.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.PluginInterfaces;
using CardData = EResults.CardDataManagement.Model.CardData;

namespace EResultsLite.Services.Interfaces
{
    public interface IResultsService
    {
        int GetResultsCount();

        Task<IEnumerable<Person>> LoadResultsAsync();

        void UpdateResult(Person result);

        void UpdateStartTime(Person person);

        /// <summary>
        /// Gets the courses session's result time with the specified start time
        /// </summary>
        /// <param name="data"></param>
        /// <param name="course"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        string GetResultTime(CardData data, DTO.Course course, string startTime);

        Task DeleteResultAsync(Person selectedResult);

        /// <summary>
        /// Recalculations the result asynchronous.
        /// </summary>
        /// <param name="person">The person.</param>
        Task<bool> RecalculateResultAsync(Person person);

        /// <summary>
        /// When resolveNewStatus is true, the implementation reads the card again against the
        /// target course and sets the status to Valid or MissingPunch; when it is false, the stored
        /// status stays as it was.
        /// </summary>
        Task MoveResultToCourseAsync(Person person, string courseName, bool resolveNewStatus);

        /// <summary>
        /// This is the import overload; it reports any failure as false instead of throwing.
        /// </summary>
        Task<bool> NewResultAsync(CardData cardData, Person competitor, DTO.Course course);

        /// <summary>
        /// Updates the result asynchronous. If return string is empty there is no error
        /// </summary>
        /// <param name="cardData">The card data.</param>
        /// <param name="competitor">The competitor.</param>
        /// <param name="course">The course.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        Task<string> NewResultAsync(CardData cardData, Person competitor, DTO.Course course,
            Result.ResultStatus status, string startTime, bool useCompetitorResultTime, Guid? copyResultsFromPersonId = null);

        /// <summary>
        /// In ResultsService, switching to or from NoTime also updates the competitor's NoTime
        /// flag.
        /// </summary>
        void UpdateStatus(Guid personId, Result.ResultStatus status);
        void UpdateResultTime(Guid id, string resultTime);

        SplitTimeData GetSplitTimeData(Guid personId);

        /// <summary>
        /// The incoming punch times are legs measured from the previous punch; the implementation
        /// turns them into running times before it stores them.
        /// </summary>
        void UpdatePunches(Guid competitorId, List<EResultsLite.Common.Model.Punch> punches);

        CourseResult GetPersonResult(Guid personId);

        PluginInterfaces.Results GetResult(Guid personId);
    }

    /// <summary>
    /// Keeps the original failure as the inner exception, so the cause survives when the error is
    /// wrapped.
    /// </summary>
    public class ResultUpdateTransactionException
        : Exception
    {
        public ResultUpdateTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
