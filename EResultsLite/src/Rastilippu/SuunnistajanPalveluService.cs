/*
 * Client for the registration service's read side and its activation key. Activation only checks
 * or stores an authorization key through RastilippuUtils. GetEvents downloads the raw events root
 * and reshapes it into series that each contain their individual events, and GetRegistrations
 * downloads one event's entries. Both fetch methods return a null list together with an SPErrors
 * code instead of throwing.
 */
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

namespace EResultsLite.Rastilippu
{
	public class SuunnistajanPalveluService : ISuunnistajanPalveluService
	{
		private readonly ILogger _logger;
		private readonly IReadonlySettingsService _settings;
		private Connection _connection;

		public SuunnistajanPalveluService(ILogger logger, IReadonlySettingsService settings)
		{
			_logger = logger;
			_settings = settings;
			_connection = new Connection(_settings.GetSuunnistajanPalveluBaseUrl());
		}

        /// <summary>
        /// Activated means a non-blank authorization key is stored. IsServiceActivated is the
        /// synchronous form of the same check.
        /// </summary>
        public Task<bool> IsActivated()
        {
            return Task.FromResult(!string.IsNullOrWhiteSpace(RastilippuUtils.GetAuthorizationKey()));
        }

        public bool IsServiceActivated()
        {
            return !string.IsNullOrWhiteSpace(RastilippuUtils.GetAuthorizationKey());
        }

        /// <summary>
        /// Runs on a thread-pool thread. A blank key is ignored, and the connection is disposed
        /// only when saving the key reports success.
        /// </summary>
        public async Task Activate(string activationKey)
        {
            await Task.Run(() =>
            {
                if (!string.IsNullOrWhiteSpace(activationKey))
                {
                    if (RastilippuUtils.SaveAuthorizationKey(activationKey))
                    {
						_connection.Dispose();
					}
                }
            });
        }

		/// <summary>
		/// Returns an empty list when the root or either collection is null. Each series gets fixed
		/// defaults (published, public, individual registration, an attendee count of 0), and its
		/// registration window equals its opening and closing dates. Events are attached by
		/// SeriesId, so an event whose SeriesId matches no series is dropped. Series dates use
		/// DateTime.Parse with the current culture, and event times must match the exact pattern or
		/// a FormatException is thrown.
		/// </summary>
		public static List<SPSeries> MapToSPSeriesList(RastilippuEventsRoot root)
		{
			if (root == null || root.EventSeries == null || root.Events == null)
			{
				return new List<SPSeries>();
			}
			List<SPSeries> spSeriesList = new List<SPSeries>();

			foreach (KeyValuePair<int, RastilippuEventSeries> pair in root.EventSeries)
			{
				RastilippuEventSeries series = pair.Value;
				var spSeries = new SPSeries
				{
					Uuid = series.Uuid.ToString(),
					Name = series.Name,
					Description = null,
					Start = System.DateTime.Parse(series.OpeningDate),
					End = System.DateTime.Parse(series.ClosingDate),
					Location = new SeriesLocation
					{
						Address = null,
						Description = series.Name
					},
					OrganizerId = null,
					PriceInCents = null,
					SportsFederationId = 0,
					StartStatus = null,
					Status = "Published",
					Visibility = "Public",
					RegistrationSettings = new RegistrationSettings
					{
						AllowedRegisterer = "All",
						MaxAttendeeCount = 0,
						RegistrationCancellable = true,
						RegistrationStart = System.DateTime.Parse(series.OpeningDate),
						RegistrationEnd = System.DateTime.Parse(series.ClosingDate),
						SeriesRegistrationMode = "Individual"
					},
					EventKind = "EventSeries",
					IndividualEvents = root.Events.Where(e => e.SeriesId == series.Id).Select(e => new SPEvent
					{
						Uuid = e.Uuid.ToString(),
						Name = e.Name,
						Description = e.Description,
						Start = System.DateTime.ParseExact(e.StartTime, "dd.MM.yyyy HH:mm", null),
						End = System.DateTime.ParseExact(e.EndTime, "dd.MM.yyyy HH:mm", null),
						Location = new SPEventLocation
						{
							Address = e.Address,
							Description = e.Name
						},
						OrganizerId = null,
						PriceInCents = null,
						SportsFederationId = null,
						StartStatus = null,
						Status = "Published",
						Visibility = "Public",
						RegistrationSettings = null,
						EventKind = "IndividualEvent"
					}).ToList()
				};
				spSeriesList.Add(spSeries);
			}
			return spSeriesList;
		}

		/// <summary>
		/// A non-success status returns a null list with that status and logs nothing. Any
		/// exception, including a parse failure inside MapToSPSeriesList, is logged and returned as
		/// ConnectionError.
		/// </summary>
		public async Task<(List<SPSeries>, SPErrors)> GetEvents()
		{
			List<SPSeries> eventsData = null;
			try
			{
				var response = await _connection.GetClient().GetAsync("events");
				var status = RastilippuUtils.CheckResponseStatus(response);
				if (status == SPErrors.None)
				{
					var root = await response.Content.ReadAsAsync<RastilippuEventsRoot>();
					eventsData = MapToSPSeriesList(root);

					return (eventsData, status);
				}
				return (eventsData, status);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				_logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
				return (eventsData, SPErrors.ConnectionError);
			}

		}

		/// <summary>
		/// The eventId is placed into the path unchanged. The result is the same as GetEvents: a
		/// list only on success, null with the status otherwise, and ConnectionError on any
		/// exception.
		/// </summary>
		public async Task<(List<SPRegistration>, SPErrors)> GetRegistrations(string eventId)
		{
			List<SPRegistration> registrations = null;
			try
			{
				var response = await _connection.GetClient().GetAsync($"events/" + eventId + "/registrations");
				var status = RastilippuUtils.CheckResponseStatus(response);
				if (status == SPErrors.None)
				{
					registrations = await response.Content.ReadAsAsync<List<SPRegistration>>();
					return (registrations, status);
				}
				return (registrations, status);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				_logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
				return (registrations, SPErrors.ConnectionError);
			}
		}
	}

}
