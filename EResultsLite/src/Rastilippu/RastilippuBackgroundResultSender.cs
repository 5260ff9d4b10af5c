/*
 * Sends new course results to the Rastilippu service from a background loop, one at a time and
 * oldest first. Start runs only when auto-send is on, a competition with an Id is loaded and the
 * service is activated, and it creates a fresh queue, cancellation source and Connection.
 * StopAndReset cancels the loop, waits for it and discards these. Prism events drive both methods,
 * and the loop stops itself on an invalid key or an unknown event.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Services;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using Polly;
using System.Reflection;

namespace EResultsLite.Rastilippu
{
	public class RastilippuBackgroundResultSender : IRastilippuBackgroundResultSender
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly INotifierService _notifierService;
		private readonly IReadonlySettingsService _settings;
		private readonly IWorkplaceService _workplaceService;
		private readonly ISuunnistajanPalveluService _spService;
		private readonly EResultsLite.Common.Logger.ILogger _logger;
		private readonly IRastilippuResultSender _resultSender;

		// ConcurrentQueue so that the _results.TryDequeue(out result) is not LIFO but FIFO. Otherwise the oldest result is put to Rastilippu last
		private ConcurrentQueue<NewCourseResultEventData> _results;
		/// <summary>
		/// True from a successful Start until StopAndReset; it is read and written only under
		/// _lock.
		/// </summary>
		private bool _running;
		private object _lock = new object();
		private CancellationTokenSource _cancelTokenSource;
		Task _senderTask;
		Connection _connection;

		public RastilippuBackgroundResultSender(IEventAggregator eventAggregator, INotifierService notifierService, IReadonlySettingsService settings, IWorkplaceService workplaceService, ISuunnistajanPalveluService spService, ILogger logger, IRastilippuResultSender resultSender)
		{
			_eventAggregator = eventAggregator;
			_notifierService = notifierService;
			_spService = spService;
			_workplaceService = workplaceService;
			_settings = settings;
			_logger = logger;
			_resultSender = resultSender;

			// Handlers run on background threads. The setting handler receives only changes of the
			// AutoSendRastilippuResults key, and false asks Prism to hold the subscriber by weak
			// reference.
			_eventAggregator.GetEvent<NewCourseResultEvent>().Subscribe(OnNewResult, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<SettingChangedEvent>().Subscribe(OnAutoSendSettingChanged, ThreadOption.BackgroundThread, false, s => s == "AutoSendRastilippuResults");
			_eventAggregator.GetEvent<CompetitionDetachedFromSPEventEvent>().Subscribe(StopAndReset, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(StopAndReset, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<CompetitionAttachedToSPEventEvent>().Subscribe(Start, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<StopBackgroundRastilippuSenderEvent>().Subscribe(StopAndReset, ThreadOption.BackgroundThread);
			// A progress dialog pauses sending. When it finishes, Start resumes only if the start
			// conditions still hold.
			_eventAggregator.GetEvent<ProgressDialogStartedEvent>().Subscribe(StopAndReset, ThreadOption.BackgroundThread);
			_eventAggregator.GetEvent<ProgressDialogFinishedEvent>().Subscribe(Start, ThreadOption.BackgroundThread);
		}

		private void OnNewResult(NewCourseResultEventData result)
		{
			lock (_lock)
			{
				// Results that arrive while stopped are dropped, not kept for a later start.
				if (!_running)
				{
					return;
				}

				_results.Enqueue(result);
			}
		}

		private void OnAutoSendSettingChanged(String na)
		{
			if (_settings.AutoSendRastilippuResults())
			{
				Start();
			}
			else
			{
				StopAndReset();
			}
		}

		private void StopAndReset(String na = "")
		{
			lock (_lock)
			{
				if (!_running)
				{
					return;
				}

				// Cancel first so the loop leaves its delay, then wait for it so nothing still
				// uses the queue or connection, then dispose and clear them.
				_cancelTokenSource.Cancel();
				_senderTask.Wait();
				_cancelTokenSource.Dispose();
				_cancelTokenSource = null;
				_results = null;
				_running = false;

				if (_connection != null)
				{
					_connection.Dispose();
				}

				_connection = null;
			}
		}

		private void OnCompetitionLoaded(String na)
		{
			// Stopping first makes a newly loaded competition get a fresh queue and connection.
			StopAndReset();
			Start();
		}

		private void Start(String na = "")
		{
			lock (_lock)
			{
				if (_running || !_settings.AutoSendRastilippuResults())
				{
					return;
				}

				var competition = _workplaceService.GetCompetitionData();

				// With no competition, no Id or no activated service, nothing starts and incoming
				// results keep being dropped.
				if(competition != null && !String.IsNullOrEmpty(competition.Id) && _spService.IsServiceActivated())
				{
					_cancelTokenSource = new CancellationTokenSource();
					_results = new ConcurrentQueue<NewCourseResultEventData>();
					_connection = new Connection(_settings.GetSuunnistajanPalveluBaseUrl());
					_running = true;
					_senderTask = Task.Run(async () => await Sender(_cancelTokenSource.Token));
				}
			}
		}

		private async Task Sender(CancellationToken cancelToken)
		{
			while (!cancelToken.IsCancellationRequested)
			{
				NewCourseResultEventData result;
				// Peek keeps the result at the head while it is sent. Only this loop dequeues, so
				// the item removed next is the same one, whether or not the send worked.
				if (_results.TryPeek(out result))
				{
					var (isSuccesfullySent, error) = await SendResultWithRetry(result, cancelToken);

					_results.TryDequeue(out result);

					if (isSuccesfullySent == false)
					{
						// Only an invalid key or an unknown event ends sending. Any other failure
						// drops that one result after an error notice.
						bool shouldStopSending = error == SPErrors.InvalidToken || error == SPErrors.NoEventFoundWithGivenKey;

						if (shouldStopSending)
						{
							if (error == SPErrors.InvalidToken)
							{
								_notifierService.Critical("Tuloksien lähettäminen Rastilippuun lopetettiin, koska Rastilippupalvelun avain ei kelpaa.");
							}
							else
							{
								_notifierService.Critical("Tuloksien lähettäminen Rastilippuun lopetettiin, koska valittua kilpailua ei löydy palvelusta.");
							}
							// Publishing leads to StopAndReset on another thread, which cancels
							// and waits for this task, so the loop ends here.
							_eventAggregator.GetEvent<StopBackgroundRastilippuSenderEvent>().Publish(string.Empty);
							break;
						}
						else
						{
							if (!cancelToken.IsCancellationRequested)
							{
								_notifierService.Error("Henkilön " + result.Result.Competitor.Name + " tuloksen lähettäminen epäonnistui.");
							}
						}
					}
				}

				// The empty continuation swallows the delay's cancellation, so a stop ends the
				// loop through the while check rather than an exception. The delay also spaces
				// sends at least a second apart.
				await Task.Delay(1000, cancelToken).ContinueWith(tsk => { });
			}
		}

		private async Task<(bool, SPErrors)> SendResultWithRetry(NewCourseResultEventData result, CancellationToken cancelToken)
		{
			try
			{
				// Exceptions other than TaskCanceledException, and ConnectionError or UnSpecified
				// results, are retried twice, after 5 and then 10 seconds, so there are up to
				// three attempts. When the retries run out, the last result is returned or the
				// last exception rethrown.
				return await Polly.Policy
					.Handle<Exception>(ex =>
					{
						if (ex is TaskCanceledException)
						{
							_logger.Error($"RastilippuBackgroundResultSender: TaskCanceledException");
							return false;
						}

						_logger.Error($"RastilippuBackgroundResultSender: got exception {ex}, retrying");
						return true;
					}).OrResult<(bool, SPErrors)>(r => r.Item2 == SPErrors.ConnectionError || r.Item2 == SPErrors.UnSpecified)
					.WaitAndRetryAsync(2, retryAttempt => TimeSpan.FromSeconds(retryAttempt * 5))
					.ExecuteAsync(() => _resultSender.SendCourseAndResult(_connection, result, cancelToken));
			}
			catch (Exception ex)
			{
				// This is needed because background delegates swallow any exception. If the code can't run and just dies,
				// we need to let it be known.
				Console.WriteLine(ex.Message);
				_logger.Error(MethodBase.GetCurrentMethod(), ex);
				// A send that throws counts as an UnSpecified failure, so the loop reports it and
				// moves on instead of stopping.
				return (false, SPErrors.UnSpecified);
			}
		}
	}
}
