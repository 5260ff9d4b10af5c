// Stand-in for the national register server (not to be had here): an HTTP server on this machine
// that answers the two lists the register import downloads, /haku/valiranki and /haku/seurat,
// with the files valiranki.csv and seurat.csv of a folder, and 404 for anything else.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace IrmaStub
{
    public sealed class IrmaServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>Serves the folder's files at prefix, e.g. http://localhost:5081/.</summary>
        public IrmaServer(string prefix, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var file = Path.Combine(_folder, Path.GetFileName(context.Request.Url.AbsolutePath) + ".csv");
                if (context.Request.Url.AbsolutePath.StartsWith("/haku/") && File.Exists(file))
                {
                    var bytes = File.ReadAllBytes(file);
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
