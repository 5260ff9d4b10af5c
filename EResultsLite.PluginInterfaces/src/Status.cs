/*
 * Five result states; Ok is zero, so a new Results starts as Ok.
 */
namespace EResultsLite.PluginInterfaces {
    public enum Status {
        Ok,
        Disq,
        Dnf,
        Dns,
        NoTime,
    }
}
