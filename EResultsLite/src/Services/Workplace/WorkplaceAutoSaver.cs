/*
 * Saves the loaded competition to its file in the background, driven by Prism events. A
 * competition-loaded event stops any running save loop, builds a serializer for the new path and
 * starts a fresh loop. Data-updated events only raise a shared flag, and the loop polls that flag
 * every 100 ms, so a burst of updates becomes one save. Each save first backs up the current file,
 * then writes courses and competition data, with saving and saved events published around it. A
 * stop request cancels the loop and waits for it before calling back; a failed save reports a
 * critical message naming the backup and ends the loop.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Events;
using EResultsLite.Properties;
using EResultsLite.Serializers.WorkplaceSerializer;
using EResultsLite.Services.Interfaces;
using Prism.Events;

namespace EResultsLite.Services.Workplace
{
    public class WorkplaceAutoSaver : IWorkplaceSaver
    {
        /// <summary>
        /// Static, so every instance shares it; it guards only _updateRequired, which event threads
        /// set and the loop reads and clears.
        /// </summary>
        private static readonly object UpdateLock = new object();

        private readonly IWorkplaceService _workplaceService;
        private readonly INotifierService _notifierService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;

        /// <summary>
        /// Replaced on every competition load because it is bound to one file path; null until the
        /// first load.
        /// </summary>
        private IWorkplaceSerializer _dataSerializer;

        /// <summary>
        /// The source, its token and _updaterTask describe the one running loop; the source is
        /// cancelled, disposed and cleared before a new loop is started.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;
        private bool _updateRequired;
        private Task _updaterTask;

        public WorkplaceAutoSaver(
            IWorkplaceService workplaceService,
            INotifierService notifierService,
            ILogger logger,
            IEventAggregator eventAggregator
        )
        {
            _workplaceService = workplaceService;
            _notifierService = notifierService;
            _logger = logger;
            _eventAggregator = eventAggregator;

            // Load and update handlers run on background threads and the stop handler on the UI
            // thread; keepSubscriberReferenceAlive makes Prism hold a strong rather than weak
            // reference to the update subscriber.
            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<CompetitionDataUpdatedEvent>().Subscribe(OnCompetitionDataUpdate, ThreadOption.BackgroundThread, keepSubscriberReferenceAlive: true);
            _eventAggregator.GetEvent<BackgroundSaverStopRequestEvent>().Subscribe(OnStopRequest, ThreadOption.UIThread);
        }

        /// <summary>
        /// Blocks the UI thread until the loop sees cancellation, which can take one 100 ms sleep
        /// plus any save in progress, and only then invokes the callback.
        /// </summary>
        private void OnStopRequest(Action callback)
        {
            if (_updaterTask != null)
            {
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                    _tokenSource.Dispose();
                    _tokenSource = null;
                }
                _updaterTask.Wait();
            }
            callback.Invoke();
        }

        private void OnCompetitionLoaded(string filePath)
        {
            try
            {
                // The old loop must exit before _dataSerializer is swapped, so that no save from
                // it runs through the new file's serializer.
                if (_updaterTask != null)
                {
                    if (_tokenSource != null)
                    {
                        _tokenSource.Cancel();
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }
                    _updaterTask.Wait();
                }
                // Needed when filepath changes.
                _dataSerializer = WorkplaceSerializerFactory.Create(filePath, _logger);

                _logger.Info($"Autosaver switched to {filePath}.");
                _tokenSource = new CancellationTokenSource();
                _token = _tokenSource.Token;
                // The loop reads the _token field; passing the token to Task.Run only keeps the
                // task from starting if it is already cancelled.
                _updaterTask = Task.Run(() => UpdaterLoop(), _token);
            }
            catch (Exception e)
            {
                // On failure no new loop is running; _dataSerializer may still be the previous
                // one, whose backup name is then reported, or null.
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                ReportSaveStoppedCriticalError();
            }
        }

        /// <summary>
        /// Only marks that a save is needed and ignores its argument; many updates between two
        /// polls collapse into a single save.
        /// </summary>
        private void OnCompetitionDataUpdate(string na)
        {
            lock (UpdateLock)
            {
                _updateRequired = true;
            }
        }

        private void UpdaterLoop()
        {
            while (!_token.IsCancellationRequested)
            {
                Thread.Sleep(100);
                var doUpdate = false;
                // Reading and clearing under one lock means an update arriving after this point
                // sets the flag again and causes another save on a later pass.
                lock (UpdateLock)
                {
                    doUpdate = _updateRequired;
                    _updateRequired = false;
                }
                if (doUpdate)
                {
                    _eventAggregator.GetEvent<CompetitionSavingEvent>().Publish(Resources.SavingInProgress);
                    _dataSerializer.BackupCurrentFile();
                    try
                    {
                        _dataSerializer.SaveWorkplace(_workplaceService.GetCourses().ToList(), _workplaceService.GetCompetitionData());
                        _eventAggregator.GetEvent<CompetitionSavedEvent>().Publish(Resources.SavingInProgress);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(MethodBase.GetCurrentMethod(), e);
                        ReportSaveStoppedCriticalError();
                        // Saved is still published after a failure, so listeners of the saving
                        // state are released before the loop ends.
                        _eventAggregator.GetEvent<CompetitionSavedEvent>().Publish(Resources.SavingInProgress);
                        // If saving to file fails stop the updater.
                        break;
                    }
                }
            }
            _logger.Info($"Autosave exits");
        }

        /// <summary>
        /// The message is the stopped text plus either the backup file name or a not-found note
        /// when the name is null, empty or whitespace, including when no serializer exists.
        /// </summary>
        private void ReportSaveStoppedCriticalError()
        {
            var filename = _dataSerializer?.GetBackupFileName();
            var msg = Resources.SaveFailedAndWillBeStopped;
            if (string.IsNullOrWhiteSpace(filename))
            {
                msg += " " + Resources.PreviousStateBackupWasNotFound;
            }
            else
            {
                msg += " " + Resources.PreviousStateBackup + " : " + filename;
            }
            _notifierService.Critical(msg);
        }
    }
}
