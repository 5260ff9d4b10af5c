/*
 * Sends one new result as it arrives: first its course is posted to the event's course list, then
 * the single result is posted under that course. The course and the result both go through the
 * same camelCase JSON POST helper as the batch uploader. Unlike the batch uploader, this class
 * catches no exceptions, so network errors and cancellations reach the caller. The connection
 * belongs to the caller and is not disposed here.
 */
using EResultsLite.Common.Logger;
using EResultsLite.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Rastilippu
{
	public class RastilippuResultSender : IRastilippuResultSender
	{
		private readonly ILogger _logger;

		public RastilippuResultSender(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// The result is sent only after the course post succeeds. Otherwise the course failure is
		/// returned and no result request is made.
		/// </summary>
		public async Task<(bool Success, SPErrors Error)> SendCourseAndResult(Connection connection, NewCourseResultEventData result, CancellationToken cancelToken)
		{
			var status = await SendCourse(connection, result, cancelToken);
			if (!status.Success)
			{
				return status;
			}
			return await SendResult(connection, result, cancelToken);
		}

		private async Task<(bool Success, SPErrors Error)> SendResult(Connection connection, NewCourseResultEventData result, CancellationToken cancelToken)
		{
			// The course id becomes the path segment in event/{id}/results, the same
			// URL shape the batch uploader uses per course.
			var courseId = result.Course.Id;
			var courseResults = new List<SPResult>
			{
				RastilippuUtils.ToRastilippuResult(result.Result, result.Competition, result.Course)
			};
			var response = await GetClient(connection).SendAsync(GetRequest(courseResults, $"event/{courseId}/results"), cancelToken);
			var sentStatus = RastilippuUtils.CheckResponseStatus(response);

			if (sentStatus == SPErrors.None)
			{
				return (true, sentStatus);
			}
			// The log line records the competition id, not the course id used in the URL.
			_logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "EventId: " + result.Competition.Id + ", SPError: " + sentStatus.ToString() + ", HttpResponseMessage.StatusCode: " + response.StatusCode.ToString());
			return (false, sentStatus);
		}

		private async Task<(bool Success, SPErrors Error)> SendCourse(Connection connection, NewCourseResultEventData result , CancellationToken cancelToken)
		{
			// Only the inner course list is posted below, and the event id is carried in the URL.
			var courses = new SPCourses
			{
				Courses = new List<SPCourse>
				{
					RastilippuUtils.ToRastilippuCourse(result.Course)
				},
				EventUuid = result.Competition.Id
			};

			var response = await GetClient(connection).SendAsync(GetRequest(courses.Courses, $"event/{result.Competition.Id}/courses"), cancelToken);
			var sentStatus = RastilippuUtils.CheckResponseStatus(response);

			if (sentStatus == SPErrors.None)
			{
				return (true, sentStatus);
			}
			_logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "EventId: " + result.Competition.Id + ", SPError: " + sentStatus.ToString() + ", HttpResponseMessage.StatusCode: " + response.StatusCode.ToString());
			return (false, sentStatus);
		}

		private static HttpRequestMessage GetRequest(object serializableObject, string requestUri)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri);
			string requestContent = JsonConvert.SerializeObject(serializableObject, new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			});
			request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
			return request;
		}

		private static HttpClient GetClient(Connection connection)
		{
			var client = connection.GetClient();
			client.DefaultRequestHeaders.Accept.Clear();
			return client;
		}
	}
}
