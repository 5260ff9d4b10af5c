/*
 * Imports a person list or courses from a file; the course import takes an optional finish line
 * control.
 */
using EResults.UtilityClasses;
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface IImportService
{
    Task<bool> ImportPersonListAsync(string filePath);
    Task<bool> ImportCoursesAsync(string filePath, int? finishLineControl);
}
