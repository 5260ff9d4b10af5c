/*
 * Lists result printers asynchronously and has a select and get pair for the chosen
 * IResultsPrinter.
 */
using EResultsLite.DTO;
using EResultsLite.PluginInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EResultsLite.Services.Interfaces;
public interface IResultsPrinterService
{
    Task<IEnumerable<IResultsPrinter>> GetPrintersAsync();
    void SelectPrinter(IResultsPrinter printer);
    IResultsPrinter GetSelectedPrinter();
}
