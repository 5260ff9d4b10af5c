// Stand-in for the cloud sign-in service of the mobile exchange, which takes a licence account's
// user name and password and hands back the user, the licence owner and the shared access
// signature addresses of the account's blob container and sign-up queue. No such service is to be
// had here and no account is made for it, so every sign-in is refused.
using System.Threading;
using System.Threading.Tasks;

namespace CloudLogin
{
    public class CloudLoginResult
    {
        public bool Success { get; set; }

        public string UserName { get; set; }

        public string LicenseOwner { get; set; }

        public string BlobSas { get; set; }

        public string QueueSas { get; set; }
    }

    public class CloudLoginClient
    {
        /// <summary>Always answers with a refusal: Success is false and no address is given.</summary>
        public Task<CloudLoginResult> LoginAsync(string userName, string password, CancellationToken cancelToken)
        {
            return Task.FromResult(new CloudLoginResult { Success = false });
        }
    }
}
