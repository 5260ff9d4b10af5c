/*
 * Stands in for the online registration and results service. Answers the routes that the
 * Rastilippu classes of 003 call, relative to the prefix (SuunnistajanPalveluServiceBaseUrl):
 *   GET    events                            -> {events, eventSeries, year, selectedClubs}
 *   GET    events/{eventUuid}/registrations  -> [registration]
 *   GET    event/{eventUuid}/courses         -> [course]
 *   POST   event/{eventUuid}/courses         <- [course], added or replaced by id
 *   DELETE event/courses/{courseId}          removes the course and its results
 *   POST   event/{courseId}/results          <- [result], added or replaced by eventUuid and resultId
 * A missing or wrong X-Authorization-rs key gives 401, an unknown event, course or route 404 and
 * an unreadable body 400; the program maps these to InvalidToken, NoEventFoundWithGivenKey and
 * UnSpecified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace RastilippuStub
{
	public class RastilippuServer : IDisposable
	{
		private HttpListener _listener;
		private Task _loop;
		private string _key;
		private string _basePath;

		public Store Store { get; }

		public RastilippuServer(Store store = null)
		{
			Store = store ?? new Store();
		}

		/// <summary>
		/// Prefix as for HttpListener, ending in a slash, e.g. "http://localhost:5080/".
		/// </summary>
		public void Start(string prefix, string key)
		{
			_key = key;
			_basePath = new Uri(prefix).AbsolutePath;
			_listener = new HttpListener();
			_listener.Prefixes.Add(prefix);
			_listener.Start();
			_loop = Task.Run(Listen);
		}

		public void Stop()
		{
			if (_listener == null)
				return;
			_listener.Close();
			_loop.Wait();
			_listener = null;
		}

		public void Dispose() => Stop();

		private async Task Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					// A client that went away mid-reply must not end the loop.
					Console.Error.WriteLine(e.Message);
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			int status;
			object body = null;
			try
			{
				if (string.IsNullOrEmpty(_key) || request.Headers["X-Authorization-rs"] != _key)
				{
					status = 401;
				}
				else
				{
					var path = request.Url.AbsolutePath.Substring(_basePath.Length);
					var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
					string content;
					using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
						content = reader.ReadToEnd();
					lock (Store)
						(status, body) = Route(request.HttpMethod, parts, content);
				}
			}
			catch (JsonException)
			{
				status = 400;
			}
			response.StatusCode = status;
			if (body != null)
			{
				var bytes = JsonSerializer.SerializeToUtf8Bytes(body, Store.Json);
				response.ContentType = "application/json; charset=utf-8";
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			response.Close();
		}

		private (int, object) Route(string method, string[] p, string content)
		{
			if (method == "GET" && p.Length == 1 && p[0] == "events")
				return (200, new { Store.Events, Store.EventSeries, Store.Year, Store.SelectedClubs });

			if (method == "GET" && p.Length == 3 && p[0] == "events" && p[2] == "registrations")
			{
				if (!FindEvent(p[1], out var eventUuid))
					return (404, null);
				return (200, Store.Registrations.GetValueOrDefault(eventUuid) ?? new List<Registration>());
			}

			if (method == "DELETE" && p.Length == 3 && p[0] == "event" && p[1] == "courses")
			{
				var found = false;
				foreach (var pair in Store.Courses)
				{
					if (pair.Value.RemoveAll(c => c.Id == p[2]) > 0)
					{
						found = true;
						Store.Results.RemoveAll(r => r.CourseId == p[2] && Guid.TryParse(r.EventUuid, out var g) && g == pair.Key);
					}
				}
				return (found ? 200 : 404, null);
			}

			if (p.Length == 3 && p[0] == "event" && p[2] == "courses" && (method == "GET" || method == "POST"))
			{
				if (!FindEvent(p[1], out var eventUuid))
					return (404, null);
				if (!Store.Courses.TryGetValue(eventUuid, out var courses))
					Store.Courses[eventUuid] = courses = new List<Course>();
				if (method == "GET")
					return (200, courses);

				var sent = Read<Course>(content);
				foreach (var course in sent)
				{
					courses.RemoveAll(c => c.Id == course.Id);
					courses.Add(course);
				}
				return (200, null);
			}

			if (method == "POST" && p.Length == 3 && p[0] == "event" && p[2] == "results")
			{
				var sent = Read<Result>(content);
				// The path holds the course id; each result names its event, which must hold that
				// course. Nothing is stored unless every result fits.
				foreach (var result in sent)
				{
					if (!FindEvent(result.EventUuid, out var eventUuid)
						|| !Store.Courses.TryGetValue(eventUuid, out var courses)
						|| !courses.Any(c => c.Id == p[1]))
						return (404, null);
				}
				foreach (var result in sent)
				{
					result.CourseId = p[1];
					Store.Results.RemoveAll(r => r.EventUuid == result.EventUuid && r.ResultId == result.ResultId);
					Store.Results.Add(result);
				}
				return (200, null);
			}

			return (404, null);
		}

		private bool FindEvent(string id, out Guid uuid)
		{
			Guid.TryParse(id, out var parsed);
			uuid = parsed;
			return parsed != Guid.Empty && Store.Events.Any(e => e.Uuid == parsed);
		}

		private static List<T> Read<T>(string content)
		{
			return JsonSerializer.Deserialize<List<T>>(content, Store.Json) ?? throw new JsonException("No list in body.");
		}
	}
}
