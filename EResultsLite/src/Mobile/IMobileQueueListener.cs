/*
 * Listens to the phone sign-up queue once created; events start and stop it.
 */
namespace EResultsLite.Mobile
{
    public interface IMobileQueueListener
    {
    }
}
