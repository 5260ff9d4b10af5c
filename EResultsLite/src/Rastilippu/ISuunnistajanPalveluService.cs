/*
 * Contract for an online service that is activated with a key, then lists events and
 * registrations, returning an SPErrors code alongside each list.
 */
using EResultsLite.Views;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EResultsLite.Rastilippu;

public interface ISuunnistajanPalveluService
{
    Task<bool> IsActivated();
    bool IsServiceActivated();
    Task Activate(string activationKey);
    Task<(List<SPSeries>, SPErrors)> GetEvents();
    Task<(List<SPRegistration>, SPErrors)> GetRegistrations(string eventId);
}
/// <summary>
/// None marks success; the other values name the kind of failure.
/// </summary>
public enum SPErrors
{
    None,
    InvalidToken,
    ConnectionError,
    NoEventFoundWithGivenKey,
    UnSpecified
}
