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
            var folder = Path.Combine(AppContext.BaseDirectory, "plugins", "ResultsPrinter");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "EResultsLite.Plugins.dll"), Path.Combine(folder, "EResultsLite.Plugins.dll"), true);

            var printers = (await new PluginsService().ResolvePluginsAsync<IResultsPrinter>()).ToList();

            Assert.Contains("Brother", Assert.Single(printers).PrinterName);

            var none = new MEFPluginLoader<IResultsPrinter>();
            await none.ComposePartsAsync("plugins/none");
            Assert.Empty(none.Plugins);
        }
    }
}
