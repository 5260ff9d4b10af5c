/*
 * Writes the person list, an OGraph applet or IOF XML to a file path, returning a success flag.
 */
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface IExportService
{
    Task<bool> ExportPersonListAsync(string filePath);
    Task<bool> ExportAsOGraphAppletAsync(string filePath);
    Task<bool> ExportAsIofXmlAsync(string filePath);
}
