/*
 * Addresses of the outside servers that the parts download from.
 */
namespace EResultsLite.Common.ServerEnvironment
{
    public static class ServerAddresses
    {
    }
}
