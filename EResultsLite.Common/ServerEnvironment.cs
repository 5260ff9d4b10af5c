/*
 * Addresses of the outside servers that the parts download from.
 */
namespace EResultsLite.Common.ServerEnvironment
{
    public static class ServerAddresses
    {
        /// <summary>
        /// The national register server the person register is downloaded from; a test points it
        /// at a server on this machine.
        /// </summary>
        public static string IrmaBaseUrl { get; set; } = "https://irma.suunnistusliitto.fi";
    }
}
