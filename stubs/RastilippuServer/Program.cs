/*
 * Stands in for the online registration and results service. Starts the in-memory server on
 * http://localhost:5080/ (the program's default SuunnistajanPalveluServiceBaseUrl) and runs until
 * Ctrl+C.
 *   RastilippuServer --key KEY [--data seed.json]
 * The key may also come from the RASTILIPPU_KEY environment variable.
 */
using System;
using System.Threading;

namespace RastilippuStub
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string key = Environment.GetEnvironmentVariable("RASTILIPPU_KEY");
			string data = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--key")
					key = args[i + 1];
				else if (args[i] == "--data")
					data = args[i + 1];
			}
			if (string.IsNullOrEmpty(key))
			{
				Console.Error.WriteLine("Usage: RastilippuServer --key KEY [--data seed.json] (or set RASTILIPPU_KEY)");
				return 1;
			}

			using var server = new RastilippuServer(data != null ? Store.Load(data) : null);
			server.Start("http://localhost:5080/", key);
			Console.WriteLine("Listening on http://localhost:5080/");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			return 0;
		}
	}
}
