/*
 * Contract for the competition workplace: courses holding competitors and their results, plus the
 * competition data and the file path in use. A competition is created or opened from a file path
 * asynchronously, with a success flag; competitors, courses and results are then edited through
 * the synchronous methods. GetData and RestoreData exchange the whole course list as an
 * ImmutableList, so a caller can keep a snapshot that later edits cannot change and hand it back.
 * Competitors are addressed by Guid and courses mostly by name.
 */
using EResultsLite.Common.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Immutable;
namespace EResultsLite.Services.Interfaces;
public interface IWorkplaceService
{
    IEnumerable<Course> GetCourses();

    /// <exception cref="System.Security.SecurityException"/>
    /// <exception cref="System.UnauthorizedAccessException"></exception>
    /// <exception cref="System.Xml.XmlException"/>
    /// <exception cref="System.Xml.Schema.XmlSchemaException"/>
    /// <exception cref="System.InvalidCastException"/>
    /// <exception cref="System.IO.IOException"/>
    /// <exception cref="System.InvalidOperationException"/>
    Task<bool> NewCompetitionAsync(string filePath, Competition competitionData);

    /// <exception cref="System.Security.SecurityException"/>
    /// <exception cref="System.UnauthorizedAccessException"></exception>
    /// <exception cref="System.Xml.XmlException"/>
    /// <exception cref="System.Xml.Schema.XmlSchemaException"/>
    /// <exception cref="System.InvalidCastException"/>
    /// <exception cref="System.IO.IOException"/>
    /// <exception cref="System.InvalidOperationException"/>
    Task<bool> OpenCompetitionAsync(string filePath);

    /// <summary>
    /// Takes the target course as a name string, while MoveCompetitorToCourse takes a competitor
    /// Guid and a Course object.
    /// </summary>
    void AddCompetitorToCourse(Competitor competitor, string course);
    void MoveCompetitorToCourse(Guid competitorId, Course course);
    void UpdateCompetitor(Competitor competitor);
    void DeleteCompetitor(Guid competitorId);
    void AddNewCourse(Course course);
    void UpdateCourse(string courseName, Course course);
    void DeleteCourse(string courseName);
    void NewResult(Guid competitorId, Common.Model.Result result);
    /// <summary>
    /// The three UpdateResult overloads take a whole competitor, a competitor Guid with a
    /// replacement result, or a CourseResult.
    /// </summary>
    void UpdateResult(Competitor competitor);
    void UpdateResult(Guid competitorId, Common.Model.Result updatedResult);
    void UpdateResult(CourseResult result);
    void DeleteResult(Guid id);
    void MoveResultToCourse(Guid competitorId, string courseName);
    /// <summary>
    /// Takes separate flags for switching autosave and for asking for a save now.
    /// </summary>
    void EnableAutoSave(bool enable, bool saveNow);
    ImmutableList<Course> GetData();
    Competition GetCompetitionData();
    void UpdateCompetitionData(Competition competitionData);
    /// <summary>
    /// Replaces the course list with the one given, such as a list earlier returned by GetData.
    /// </summary>
    void RestoreData(ImmutableList<Course> originalData);
    /// <summary>
    /// Each tuple pairs a competitor with a string, the same pair that AddCompetitorToCourse takes;
    /// additions and updates come in separate lists.
    /// </summary>
    void BatchUpsert(List<(Competitor, string)> add, List<(Competitor, string)> update);
    void BatchDelete(List<Competitor> competitors);
    string GetCurrentFilePath();
}
