/*
 * Receives status text while work runs, then a final info and error message.
 */
namespace EResultsLite.Views.ProgressDialog;
public interface IProgress
{
    void UpdateStatus(string status);
    void Finished(string infoMessage, string errorMessage);
}
