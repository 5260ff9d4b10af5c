/*
 * Result handling for persons: loading results, creating a result from card data for a competitor
 * and course, and editing status, times, punches and course. Most edits take a person Guid, and
 * the course is the DTO Course under alias C.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.PluginInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using C = EResultsLite.DTO.Course;
namespace EResultsLite.Services.Interfaces;
public interface IResultsService
{
    Task<IEnumerable<Person>> LoadResultsAsync();
    void UpdateResult(Person result);
    /// <summary>
    /// This overload takes an explicit status, start time and the optional Guid of a person to copy
    /// results from, and returns a string; the shorter overload returns a success flag.
    /// </summary>
    Task<string> NewResultAsync(CardData cardData, Person selectedCompetitor, C selectedCourse, Result.ResultStatus selectedStatus, string startTime, bool useCompetitorResultTime, Guid? copyResultsFromPersonId);
    Task<bool> NewResultAsync(CardData cardData, Person selectedCompetitor, C selectedCourse);
    /// <summary>
    /// Computes a result time string from card data, course and start time.
    /// </summary>
    string GetResultTime(CardData cardData, C course, string startTime);
    Task DeleteResultAsync(Person selectedResult);
    void UpdateStatus(Guid personId, Result.ResultStatus status);
    void UpdateResultTime(Guid id, string resultTime);
    void UpdateStartTime(Person updatedResult);
    /// <summary>
    /// These three lookups by person Guid return SplitTimeData, Results and CourseResult.
    /// </summary>
    SplitTimeData GetSplitTimeData(Guid personId);
    Results GetResult(Guid personId);
    CourseResult GetPersonResult(Guid personId);
    Task MoveResultToCourseAsync(Person result, string courseName, bool resolveNewStatus);
    int GetResultsCount();
    Task<bool> RecalculateResultAsync(Person selectedResult);
    /// <summary>
    /// Punch is qualified to Common.Model because the card data model namespace imported here also
    /// has a Punch type.
    /// </summary>
    void UpdatePunches(Guid competitorId, List<Common.Model.Punch> punches);
}
