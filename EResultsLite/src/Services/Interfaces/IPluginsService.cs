/*
 * Resolves plugin instances of the requested type T asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface IPluginsService
{
    Task<IEnumerable<T>> ResolvePluginsAsync<T>();
}
