/*
 * Stands in for the online registration and results service: the in-memory data it serves. Events,
 * series and registrations are read-only for the program and come from a seed file or from a test;
 * courses (per event uuid) and results are what the program uploads. Property names match the JSON
 * the program reads and writes (camelCase out, any casing in). Lock the store while changing it
 * during a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace RastilippuStub
{
	public class Store
	{
		public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

		public List<Event> Events { get; set; } = new List<Event>();
		public Dictionary<int, EventSeries> EventSeries { get; set; } = new Dictionary<int, EventSeries>();
		public int Year { get; set; }
		public List<int> SelectedClubs { get; set; } = new List<int>();
		public Dictionary<Guid, List<Registration>> Registrations { get; set; } = new Dictionary<Guid, List<Registration>>();
		public Dictionary<Guid, List<Course>> Courses { get; set; } = new Dictionary<Guid, List<Course>>();
		public List<Result> Results { get; set; } = new List<Result>();

		/// <summary>
		/// Reads a store from a JSON file with the same property names, e.g.
		/// {"events":[...],"eventSeries":{"1":{...}},"registrations":{"&lt;event uuid&gt;":[...]}}.
		/// </summary>
		public static Store Load(string path)
		{
			return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Json);
		}
	}

	public class Event
	{
		public int Id { get; set; }
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		/// <summary>"dd.MM.yyyy HH:mm", as the program parses it.</summary>
		public string StartTime { get; set; }
		public string EndTime { get; set; }
		public string Address { get; set; }
		public int SeriesId { get; set; }
	}

	public class EventSeries
	{
		public int Id { get; set; }
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string OpeningDate { get; set; }
		public string ClosingDate { get; set; }
	}

	public class Registration
	{
		public string EmitNumber { get; set; }
		public string UserCurrentEmitNumber { get; set; }
		public string UserSslId { get; set; }
		public bool RentalEmit { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public DateTime RegistrationTime { get; set; }
		public string PaymentType { get; set; }
		public string PaymentStatus { get; set; }
		public double PaymentAmount { get; set; }
	}

	public class Course
	{
		public List<string> Controls { get; set; }
		public string Id { get; set; }
		public int Length { get; set; }
		public string Name { get; set; }
		public int Order { get; set; }
	}

	public class Result
	{
		public string Club { get; set; }
		public List<ControlTime> ControlTimes { get; set; }
		public string CourseId { get; set; }
		public string EmitNumber { get; set; }
		public string EventUuid { get; set; }
		public string Name { get; set; }
		public string ReadTime { get; set; }
		public string ResultId { get; set; }
		public string SportId { get; set; }
		public string StartTime { get; set; }
		public int Status { get; set; }
	}

	public class ControlTime
	{
		public string Code { get; set; }
		public int Time { get; set; }
	}
}
