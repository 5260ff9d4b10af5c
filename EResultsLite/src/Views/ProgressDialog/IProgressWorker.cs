/*
 * Disposable unit of work that reports through IProgress and is given a cancellation token.
 */
using System.Threading;
namespace EResultsLite.Views.ProgressDialog;
public interface IProgressWorker : System.IDisposable
{
    void DoWork(IProgress progress, CancellationToken token);
}
