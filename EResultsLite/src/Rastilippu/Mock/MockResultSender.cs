/*
 * Stands in for the real result sender. It reports a course upload and then a result upload, each
 * as a console line with a tick stamp, a five-second wait and a second line, and reports success
 * whenever it completes. Cancelling the token ends the current wait by throwing from Task.Delay
 * rather than by returning an error.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using EResults.EmitReader;
using EResultsLite.Events;

namespace EResultsLite.Rastilippu.Mock
{
    public class MockResultSender : IRastilippuResultSender
    {
        public async Task<(bool, SPErrors)> SendCourseAndResult(Connection connection, NewCourseResultEventData result,
            CancellationToken cancelToken)
        {
            var courseSendResult = await SendCourse(connection, result, cancelToken);
            // The result step runs only after the course step reports success; a failed course
            // step's tuple is passed back unchanged.
            if (!courseSendResult.Item1)
            {
                return courseSendResult;
            }

            return await SendResult(connection, result, cancelToken);
        }

        private async Task<(bool, SPErrors)> SendResult(Connection connection, NewCourseResultEventData result,
            CancellationToken cancelToken)
        {
            Console.WriteLine($"{DateTime.UtcNow.Ticks}: MOCK - Sending results");
            await Task.Delay(5000, cancelToken);
            Console.WriteLine($"{DateTime.UtcNow.Ticks}: MOCK - Sent results");
            return (true, SPErrors.None);
        }

        private async Task<(bool, SPErrors)> SendCourse(Connection connection, NewCourseResultEventData result,
            CancellationToken cancelToken)
        {
            Console.WriteLine($"{DateTime.UtcNow.Ticks}: MOCK - Sending course");
            await Task.Delay(5000, cancelToken);
            Console.WriteLine($"{DateTime.UtcNow.Ticks}: MOCK - Sent course");
            return (true, SPErrors.None);
        }
    }
}
