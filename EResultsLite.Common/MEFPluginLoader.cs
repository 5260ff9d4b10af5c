/*
 * Finds the plug-ins of one interface in the assemblies of a folder under the program's folder
 * and creates them. A missing folder gives no plug-ins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EResultsLite.Common
{
    public class MEFPluginLoader<T>
    {
        [ImportMany]
        public IEnumerable<T> Plugins { get; private set; } = Enumerable.Empty<T>();

        /// <summary>
        /// The path is relative to the program's folder; either slash separates its parts.
        /// </summary>
        public Task ComposePartsAsync(string path)
        {
            return Task.Run(() =>
            {
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
                if (!Directory.Exists(folder))
                {
                    return;
                }
                using (var catalog = new DirectoryCatalog(folder))
                {
                    var container = new CompositionContainer(catalog);
                    container.ComposeParts(this);
                }
            });
        }
    }
}
