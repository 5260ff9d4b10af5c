/*
 * Loads plugins of a requested interface through MEFPluginLoader from a folder chosen by type;
 * only IResultsPrinter has a folder, and any other type throws before loading starts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.PluginInterfaces;
using EResultsLite.Services.Interfaces;


namespace EResultsLite.Services
{
    public class PluginsService : IPluginsService
    {
        public async Task<IEnumerable<T>> ResolvePluginsAsync<T>()
        {
            var pluginLoader = new MEFPluginLoader<T>();
            await pluginLoader.ComposePartsAsync(GetPluginPath<T>());
            return pluginLoader.Plugins;
        }

        private string GetPluginPath<T>()
        {
            if (typeof(T) == typeof(IResultsPrinter))
            {
                return "plugins\\ResultsPrinter";
            }

            throw new Exception("Unknown plugin type");
        }
    }
}
