/*
 * Uploads a whole competition to the registration service as one background job run through the
 * progress dialog. DoWork chains three network steps in a fixed order: delete every course the
 * service already holds for the event, post the editable courses, then post their results grouped
 * by course. Each helper returns a success flag and an SPErrors code instead of throwing, so
 * DoWork turns the first failure into a localized message. The cancellation token is stored in a
 * field at the start of DoWork so the helpers can pass it to their requests.
 */
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Views.ProgressDialog;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Rastilippu
{
    /// <summary>
    /// Holds one Connection for its whole lifetime and releases it in Dispose, so one instance
    /// serves one upload.
    /// </summary>
    public class RastilippuResultsSender : IProgressWorker, IDisposable
    {
        private readonly Competition _competition;
        private readonly List<Course> _courses;
        private readonly ILogger _logger;
        private readonly Connection _connection;
        private readonly IReadonlySettingsService _settings;
        /// <summary>
        /// Set by DoWork before any request is made; the helpers read it from here because they
        /// take no token parameter.
        /// </summary>
        private CancellationToken _cancelToken;

        public RastilippuResultsSender(Competition competition, List<Course> courses, ILogger logger, IReadonlySettingsService settings)
        {
            _competition = competition;
            _courses = courses;
            _logger = logger;
            _settings = settings;
            _connection = new Connection(_settings.GetSuunnistajanPalveluBaseUrl());
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>
        /// Runs delete, course upload, result building and result upload in sequence, and each step
        /// runs only if the previous one succeeded. Cancellation is checked only between steps, so
        /// a request already running finishes first. Every exit calls progress.Finished exactly
        /// once: success text goes in the first argument and error text in the second, with the
        /// other left empty. Exceptions that escape the helpers are logged and reported with the
        /// generic failure text.
        /// </summary>
        public async void DoWork(IProgress progress, CancellationToken cancelToken)
        {
            _cancelToken = cancelToken;
            try
            {
                progress.UpdateStatus("Poistetaan kilpailun tiedot.");
                var deleteStatus = await DeleteCurrentEventResults();
                if (deleteStatus.Success)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        progress.Finished("Lähetys peruttiin", string.Empty);
                        return;
                    }
                    progress.UpdateStatus("Lähetetään ratatietoja.");
                    var sendCoursesStatus = await SendEventCourses();
                    if (sendCoursesStatus.Success)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            progress.Finished("Lähetys peruttiin", string.Empty);
                            return;
                        }
                        progress.UpdateStatus("Muodostetaan tuloksia.");
                        // Runs synchronously and sends nothing; it only converts the editable
                        // courses' results into request objects.
                        var results = PrepareResults();

                        if (cancelToken.IsCancellationRequested)
                        {
                            progress.Finished("Lähetys peruttiin", string.Empty);
                            return;
                        }
                        progress.UpdateStatus("Lähetetään tuloksia.");
                        var sendResultsStatus = await SendEventResults(results);
                        if (sendResultsStatus.Success)
                        {
                            progress.Finished("Tiedot lähettiin onnistuneesti.", string.Empty);
                        }
                        else
                        {
                            progress.Finished(string.Empty, ParseErrorMessage(sendResultsStatus.Error));
                        }
                    }
                    else
                    {
                        progress.Finished(string.Empty, ParseErrorMessage(sendCoursesStatus.Error));
                    }
                }
                else
                {
                    progress.Finished(string.Empty, ParseErrorMessage(deleteStatus.Error));
                }
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                progress.Finished(string.Empty, "Tietojen lähetys epäonnistui.");
            }
        }

        /// <summary>
        /// InvalidToken and NoEventFoundWithGivenKey each get a specific reason appended to the
        /// generic failure text. Every other code, including ConnectionError, gets the generic text
        /// alone.
        /// </summary>
        private string ParseErrorMessage(SPErrors error)
        {
            switch (error)
            {
                case SPErrors.InvalidToken:
                    return "Tietojen lähetys epäonnistui. Rastilipun avain ei kelpaa.";
                case SPErrors.NoEventFoundWithGivenKey:
                    return "Tietojen lähetys epäonnistui. Valittua kilpailua ei löytynyt Rastilippupalvelusta.";
                default:
                    return "Tietojen lähetys epäonnistui.";
            }
        }

        /// <summary>
        /// Asks the service which courses it holds for this competition, then deletes them one by
        /// one by course id. An empty or null course list counts as success with nothing deleted.
        /// The first failed delete is logged and returned, and any remaining courses are left in
        /// place. Any exception, including a cancelled request, is logged and returned as
        /// ConnectionError.
        /// </summary>
        private async Task<(bool Success, SPErrors Error)> DeleteCurrentEventResults()
        {
            try
            {
                var response = await GetClient().GetAsync($"event/{_competition.Id}/courses");
                var status = RastilippuUtils.CheckResponseStatus(response);
                if (status == SPErrors.None)
                {
                    var courses = await response.Content.ReadAsAsync<List<SPCourse>>();

                    // Starts as success so that the loop below only has to record the first
                    // failure.
                    var overalStatus = (true, SPErrors.None);
                    if (courses != null && courses.Count > 0)
                    {
                        foreach (var course in courses)
                        {
                            var deleteResponse = await GetClient().DeleteAsync($"event/courses/{course.Id}", _cancelToken);
                            var deleteStatus = RastilippuUtils.CheckResponseStatus(deleteResponse);
                            if (deleteStatus != SPErrors.None)
                            {
                                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), $"EventId: {_competition.Id}, SPError: {deleteStatus.ToString()}, HttpResponseMessage.StatusCode: {deleteResponse.StatusCode.ToString()}");
                                overalStatus = (false, deleteStatus);
                                break;
                            }
                        }
                    }
                    return overalStatus;
                }
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), $"EventId: {_competition.Id}, SPError: {status.ToString()}, HttpResponseMessage.StatusCode: {response.StatusCode.ToString()}");
                return (false, status);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                return (false, SPErrors.ConnectionError);
            }
        }

        /// <summary>
        /// Only courses marked Editable are converted and sent. The body is the bare course list,
        /// not the SPCourses wrapper, so the event id travels only in the URL.
        /// </summary>
        private async Task<(bool Success, SPErrors Error)> SendEventCourses()
        {
            try
            {
                var courses = new SPCourses
                {
                    EventUuid = _competition.Id,
                    Courses = _courses.Where(course => course.Editable).Select(course => RastilippuUtils.ToRastilippuCourse(course)).ToList()
                };
                var response = await GetClient().SendAsync(GetRequest(courses.Courses, $"event/{_competition.Id}/courses"), _cancelToken);
                var status = RastilippuUtils.CheckResponseStatus(response);

                if (status == SPErrors.None)
                {
                    return (true, status);
                }
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), $"EventId: {_competition.Id}, SPError: {status.ToString()}, HttpResponseMessage.StatusCode: {response.StatusCode.ToString()}");
                return (false, status);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                return (false, SPErrors.ConnectionError);
            }
        }

        /// <summary>
        /// Results are grouped by CourseId and each course's results go in a separate POST to
        /// event/{courseId}/results. For example, five results over two courses make two requests.
        /// An empty list sends nothing and returns success. A null list throws, and the throw is
        /// caught below and reported as ConnectionError.
        /// </summary>
        private async Task<(bool Success, SPErrors Error)> SendEventResults(List<SPResult> results)
        {
            try
            {
                if (results == null)
                {
                    throw new ArgumentNullException(nameof(results));
                }

                var groupedResults = results.GroupBy(r => r.CourseId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                var overalStatus = (true, SPErrors.None);
                foreach (KeyValuePair<string, List<SPResult>> kvp in groupedResults)
                {
                    var courseId = kvp.Key;
                    var courseResults = kvp.Value;
                    var response = await GetClient().SendAsync(GetRequest(courseResults, $"event/{courseId}/results"), _cancelToken);
                    var status = RastilippuUtils.CheckResponseStatus(response);

                    if (status != SPErrors.None)
                    {
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), $"EventId: {_competition.Id}, SPError: {status.ToString()}, HttpResponseMessage.StatusCode: {response.StatusCode.ToString()}");
                        overalStatus = (false, status);
                        // Stops at the first rejected course, so results for later courses are not
                        // sent.
                        break;
                    }
                }
                return overalStatus;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                return (false, SPErrors.ConnectionError);
            }
        }

        /// <summary>
        /// Flattens every editable course's results into one list, and each result is converted
        /// together with its own course and the competition. Results of non-editable courses are
        /// skipped, which matches the course filter in SendEventCourses.
        /// </summary>
        private List<SPResult> PrepareResults()
        {
            return _courses
                .Where(course => course.Editable)
                .SelectMany(c => c.Results, (c, t) => new { Result = t, Course = c })
                .Select(a => RastilippuUtils.ToRastilippuResult(a.Result, _competition, a.Course))
                .ToList();
        }

        /// <summary>
        /// Builds a POST whose body is the object serialized as UTF-8 JSON with camelCase property
        /// names, so CourseId is written as "courseId". The URI is relative to the connection's
        /// base address.
        /// </summary>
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

        /// <summary>
        /// Clears the Accept headers each time a client is taken from the connection, before any
        /// request is sent.
        /// </summary>
        private HttpClient GetClient()
        {
            var client = _connection.GetClient();
            client.DefaultRequestHeaders.Accept.Clear();
            return client;
        }
    }
}
