/*
 * Course management keyed by course name, where alias C stands for the DTO Course and GetCourse
 * returns the unaliased Course type instead.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;
using System.Collections.Generic;
using C = EResultsLite.DTO.Course;
namespace EResultsLite.Services.Interfaces;
public interface ICoursesService
{
    IEnumerable<C> GetCourses();
    C CreateNewCourse();
    /// <summary>
    /// Creates a course from a sequence of card punches; Punch is qualified to the card data model
    /// type.
    /// </summary>
    C CreateNewCourse(IEnumerable<EResults.CardDataManagement.Model.Punch> punches);
    C CreateNewCourse(string courseName);
    void UpdateCourse(string courseName, C updatedCourse);
    void DeleteCourse(string courseName);
    /// <summary>
    /// These checks tell whether a course has competitors or results, which a caller can consult
    /// before DeleteCourse.
    /// </summary>
    bool CourseHasCompetitors(string courseName);
    bool CourseHasResults(string courseName);
    Course GetCourse(string courseName);
    int GetCourseCompetitorCount(C course);
    int GetCourseResultCount(C course);
}
