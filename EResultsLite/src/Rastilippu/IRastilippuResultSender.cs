/*
 * Sends a new course result, with its course, to the registration service.
 */
using EResultsLite.Events;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Rastilippu
{
    public interface IRastilippuResultSender
    {
        Task<(bool Success, SPErrors Error)> SendCourseAndResult(Connection connection, NewCourseResultEventData result, CancellationToken cancelToken);
    }
}
