/*
 * Writes results asynchronously using the given write settings.
 */
using EResults.UtilityClasses;
using EResultsLite.DTO;
using System.Threading.Tasks;

namespace EResultsLite.Services.Interfaces;

public interface IResultsWriterService
{
    Task WriteAsync(ResultWriteSettings settings);
}
