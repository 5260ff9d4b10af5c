/*
 * Types that Newtonsoft.Json fills from the registration service's responses about events and
 * event series, plus a converter for their date fields. RastilippuEventsRoot mirrors the raw
 * "events" response, in which events point to their series through SeriesId and times are plain
 * strings. SuunnistajanPalveluService turns that root into SPSeries objects with nested SPEvent
 * lists.
 */
using Newtonsoft.Json;
using System;

namespace EResultsLite.Rastilippu
{
    #region SPEvent

    public class SeriesLocation
    {
        public object Address { get; set; }
        public string Description { get; set; }
    }

    public class RegistrationSettings
    {
        public string AllowedRegisterer { get; set; }
        public int MaxAttendeeCount { get; set; }
        public bool RegistrationCancellable { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime RegistrationEnd { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime RegistrationStart { get; set; }
        public string SeriesRegistrationMode { get; set; }
    }

	/// <summary>
	/// Used only through the JsonConverter attribute on single properties, so CanConvert returning
	/// false just keeps it from being picked for other types. Writing throws NotSupportedException,
	/// so these types can be read from JSON but not written.
	/// </summary>
	public class DateTimeConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads whatever value the token holds and converts it to DateTime dynamically. A JSON
		/// null or any value that cannot be converted is swallowed and leaves DateTime.MinValue. On
		/// success only the Kind is set to Local, and the clock value is not shifted.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			DateTime dateTime = DateTime.MinValue;
			var desObj = serializer.Deserialize<dynamic>(reader);
			try
			{
				dateTime = desObj;
				dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
			}
			catch { }
			
			return dateTime;
		}

		public override bool CanConvert(Type objectType)
		{
			return false;
		}
	}

	public class SPEventLocation
	{
		public object Address { get; set; }
		public string Description { get; set; }
	}

	public class SPEvent
	{
		public string Uuid { get; set; }
		public int AreaId { get; set; }
		public string Name { get; set; }
		public object Description { get; set; }
		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime End { get; set; }
		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime Start { get; set; }
		public SPEventLocation Location { get; set; }
		public object OrganizerId { get; set; }
		public int? PriceInCents { get; set; }
		public object SportsFederationId { get; set; }
		public object StartStatus { get; set; }
		public string Status { get; set; }
		public string Visibility { get; set; }
		public object RegistrationSettings { get; set; }
		public string EventKind { get; set; }
	}

	public class SPSeries
	{
		public string Uuid { get; set; }
		public string Name { get; set; }
		public object Description { get; set; }
		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime End { get; set; }
		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime Start { get; set; }
		public SeriesLocation Location { get; set; }
		public object OrganizerId { get; set; }
		public int? PriceInCents { get; set; }
		public int SportsFederationId { get; set; }
		public string StartStatus { get; set; }
		public string Status { get; set; }
		public string Visibility { get; set; }
		public RegistrationSettings RegistrationSettings { get; set; }
		public System.Collections.Generic.List<SPEvent> IndividualEvents { get; set; }
		public string EventKind { get; set; }
	}

    #endregion SPEvent


	/// <summary>
	/// EventSeries is keyed by an int, and each RastilippuEvent joins its series by matching
	/// SeriesId to RastilippuEventSeries.Id rather than to the key.
	/// </summary>
	public class RastilippuEventsRoot
	{
		public System.Collections.Generic.List<RastilippuEvent> Events { get; set; }
		public System.Collections.Generic.Dictionary<int, RastilippuEventSeries> EventSeries { get; set; }
		public int Year { get; set; }
		public System.Collections.Generic.List<int> SelectedClubs { get; set; }
	}

	public class RastilippuEvent
	{
		public int Id { get; set; }
		public System.Guid Uuid { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// These time strings are parsed later with the exact pattern "dd.MM.yyyy HH:mm".
		/// </summary>
		public string StartTime { get; set; }
		public string EndTime { get; set; }
		public string Address { get; set; }
		public string Disciplines { get; set; }
		public System.Collections.Generic.List<string> Orienteering { get; set; }
		public System.Collections.Generic.List<string> Clubs { get; set; }
		public string AdditionalInfo { get; set; }
		public int SeriesId { get; set; }
	}

	public class RastilippuEventSeries
	{
		public int Id { get; set; }
		public System.Guid Uuid { get; set; }
		public string Name { get; set; }
		public string OpeningDate { get; set; }
		public string ClosingDate { get; set; }
	}
}
