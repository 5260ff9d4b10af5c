/*
 * Adds or updates the competitors that signed up by phone in the loaded competition.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Mobile
{
    public interface IMobileService
    {
        Task UpsertMobileRegistrations(IEnumerable<MobileQueueContent> registrations, CancellationToken cancelToken);
    }
}
