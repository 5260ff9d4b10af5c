/*
 * Addresses of the outside servers that the parts download from.
 */
namespace EResultsLite.Common.ServerEnvironment
{
    public static class ServerAddresses
    {
        /// <summary>
        /// The national register server the person register is downloaded from. It points at this
        /// machine, where the stand-in stubs/IrmaServer answers; a deployment sets the real server.
        /// </summary>
        public static string IrmaBaseUrl { get; set; } = "http://localhost:5081";
    }
}
