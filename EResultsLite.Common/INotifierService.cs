/*
 * Shows a message to the user at one of four severities.
 */
namespace EResultsLite.Common
{
    public interface INotifierService
    {
        void Critical(string message);

        void Error(string message);

        void Info(string message);

        void Warning(string message);
    }
}
