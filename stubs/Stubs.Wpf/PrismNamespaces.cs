// Stand-in for Prism's region and dialog service namespaces (Prism.Regions,
// Prism.Services.Dialogs): 003 imports them but calls no member, so each holds only an internal
// marker that makes the namespace exist.
namespace Prism.Regions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Prism.Services.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
