/*
 * Printer contract: a read-only name and three print methods returning void.
 */
namespace EResultsLite.PluginInterfaces {
    public interface IResultsPrinter {
        string PrinterName { get; }

        void PrintCardData(CardData data);

        void PrintResults(Results results);

        void PrintTestPrint();
    }
}
