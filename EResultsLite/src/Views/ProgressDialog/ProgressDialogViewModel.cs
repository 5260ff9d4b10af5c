/*
 * Runs an IProgressWorker on the thread pool and acts as the IProgress it reports to. Start
 * publishes ProgressDialogStartedEvent, enables cancelling and launches DoWork with this object
 * and a cancellation token. The worker calls UpdateStatus while running and Finished at the end.
 * Both marshal onto the UI thread, so the worker may call them from its background thread.
 * Finished shows a message, disposes the worker, closes the window and publishes
 * ProgressDialogFinishedEvent. Start must run before Finished, because Finished uses the stored
 * worker and callback.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;

namespace EResultsLite.Views.ProgressDialog
{
    public class ProgressDialogViewModel : BindableBase, IProgress
    {
        private readonly INotifierService _notifierService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        /// <summary>
        /// Created once in the constructor and never reset, so after a cancel the token stays
        /// cancelled for this instance.
        /// </summary>
        private readonly CancellationTokenSource _cancelTokenSource;
        private Action _closeWindowCallback;
        private IProgressWorker _worker;

        private bool _canCancel;

        public DelegateCommand CancelCommand { get; }

        public bool CanCancel
        {
            get => _canCancel;
            set => SetProperty(ref _canCancel, value);
        }

        private string _status;

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public ProgressDialogViewModel(
            IEventAggregator eventAggregator,
            INotifierService notifierService,
            ILogger logger
             )
        {
            _eventAggregator = eventAggregator;
            _notifierService = notifierService;
            _logger = logger;

            CancelCommand = new DelegateCommand(OnCancelPressed);
            _cancelTokenSource = new CancellationTokenSource();
        }

        public void Start(IProgressWorker worker, Action closeWindowCallback)
        {
            _eventAggregator.GetEvent<Events.ProgressDialogStartedEvent>().Publish(string.Empty);
            CanCancel = true;

            _closeWindowCallback = closeWindowCallback;
            _worker = worker;

            // Only DoWork gets the token, so it runs even after an early cancel and the worker has
            // to watch the token itself to stop and call Finished. A worker that throws instead is
            // logged and finished here with the generic error.
            Task.Run(() =>
            {
                try
                {
                    worker.DoWork(this, _cancelTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), e);
                    Finished(string.Empty, Properties.Resources.UnexpectedError);
                }
            });
        }

        public void UpdateStatus(string status)
        {
            // Dispatcher.Invoke sets Status on the UI thread and blocks the calling worker thread
            // until that is done.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Status = status;
            }));
        }

        /// <summary>
        /// An error message wins over an info message: if both are set, only the error is shown,
        /// and if both are blank, neither is. The worker is disposed before the window closes, and
        /// the finished event is published last.
        /// </summary>
        public void Finished(string infoMessage, string errorMessage)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    _notifierService.Error(errorMessage);
                }
                else if (!string.IsNullOrWhiteSpace(infoMessage))
                {
                    _notifierService.Info(infoMessage);
                }

                _worker.Dispose();
                _closeWindowCallback.Invoke();

                _eventAggregator.GetEvent<Events.ProgressDialogFinishedEvent>().Publish(string.Empty);
            }));
        }

        /// <summary>
        /// Only requests cancellation; the window stays open until the worker calls Finished.
        /// CanCancel becomes false and Status shows the cancelling text.
        /// </summary>
        private void OnCancelPressed()
        {
            Status = Properties.Resources.ProgressDialog_Cancelling;
            CanCancel = false;
            _cancelTokenSource.Cancel();
        }
    }
}
