/*
 * Sends new results to the registration service in the background once created; events start
 * and stop it.
 */
namespace EResultsLite.Rastilippu
{
    public interface IRastilippuBackgroundResultSender
    {
    }
}
