/*
 * Imports the person register from a file of a given import type or exports it, returning error
 * text, and lets a running import be cancelled.
 */
using EResultsLite.PersonRegister;
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface IPersonRegisterImportExportService
{
    /// <returns>Returns error message if something fails</returns>
    Task<string> ImportAsync(PersonRegisterImportTypes type, string filePath);

    /// <returns>Returns error message if something fails</returns>
    Task<string> ExportAsync(string filePath);

    void CancelImport();
}
