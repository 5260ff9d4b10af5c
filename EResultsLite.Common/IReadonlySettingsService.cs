/*
 * The application settings that services only read: where the registration service is and
 * whether results are sent to it automatically.
 */
namespace EResultsLite.Common
{
    public interface IReadonlySettingsService
    {
        string GetSuunnistajanPalveluBaseUrl();

        bool AutoSendRastilippuResults();
    }
}
