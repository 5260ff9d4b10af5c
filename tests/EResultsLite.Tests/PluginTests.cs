/*
 * Checks plugin loading for results printers: PluginsService must find exactly one
 * IResultsPrinter, whose printer name contains the expected text, and a loader pointed at an empty
 * plugins folder composes no plugins.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.PluginInterfaces;
using EResultsLite.Services;
using Xunit;

namespace EResultsLite.Tests
{
    public class PluginTests
    {
        [Fact]
        public async Task ResultPrintersAreLoadedFromThePluginsFolder()
        {
            var printers = (await new PluginsService().ResolvePluginsAsync<IResultsPrinter>()).ToList();

            Assert.Contains("Brother", Assert.Single(printers).PrinterName);

            var none = new MEFPluginLoader<IResultsPrinter>();
            await none.ComposePartsAsync("plugins/none");
            Assert.Empty(none.Plugins);
        }
    }
}
