/*
 * Contract for starting, forcing and stopping repeated updates for an event id at a set interval.
 */
namespace EResultsLite.Views.StartView; 
public interface ISuunnistajanPalveluUpdater
{
    void Start(string eventId, int intervalInSeconds);
    void UpdateNow();
    void Stop();
}
