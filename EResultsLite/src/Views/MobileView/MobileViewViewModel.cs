/*
 * Backs the Mobile tab. Logging in to the licence account through the cloud sign-in gives the
 * shared access addresses of the account's blob container and sign-up queue; a refused sign-in is
 * reported with MobileError_LoginFailed. The queue address goes to the queue listener through
 * LoggedInEvent, and the container address is kept here for listing the competitions and the
 * person register in the container, sending the loaded competition or the register, and
 * downloading or removing a listed file. One such job runs at a time with its progress text shown,
 * and Cancel ends it. Each BlobErrors result other than None is shown as its Mobile error text.
 * Listen for starters asks the queue listener to start or stop; the shown state is the one the
 * listener reports back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CloudLogin;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Mobile;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;

namespace EResultsLite.Views.MobileView
{
    public class MobileViewViewModel : BindableBase
    {
        private readonly IMobileBlobService _blobService;
        private readonly IWorkplaceService _workplaceService;
        private readonly CloudLoginClient _loginClient;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotifierService _notifierService;
        private readonly IQueryDialogService _queryDialogService;
        private readonly IFileService _fileService;
        private readonly ILogger _logger;

        private string _blobSas;
        private CancellationTokenSource _cancelTokenSource;

        private string _userName;
        private string _loggedInUser;
        private string _licenseOwner;
        private bool _loggedIn;
        private bool _busy;
        private string _progressText;
        private bool _competitionLoaded;
        private bool _receiving;
        private BlobFileInfo _selectedBlob;

        /// <summary>
        /// The files of the container as the last listing gave them.
        /// </summary>
        public ObservableCollection<BlobFileInfo> Blobs { get; } = new ObservableCollection<BlobFileInfo>();

        public DelegateCommand LoginCommand { get; }
        public DelegateCommand LogoutCommand { get; }
        public DelegateCommand UpdateListCommand { get; }
        public DelegateCommand SendCurrentCompetitionCommand { get; }
        public DelegateCommand SendPersonRegisterCommand { get; }
        public DelegateCommand<BlobFileInfo> DownloadFileCommand { get; }
        public DelegateCommand<BlobFileInfo> RemoveFileCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public string UserName { get => _userName; set => SetProperty(ref _userName, value); }

        /// <summary>
        /// Set by the view from its password box, which offers no binding; cleared after each
        /// login.
        /// </summary>
        public string Password { get; set; }

        public string LoggedInUser { get => _loggedInUser; set => SetProperty(ref _loggedInUser, value); }
        public string LicenseOwner { get => _licenseOwner; set => SetProperty(ref _licenseOwner, value); }
        public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
        public BlobFileInfo SelectedBlob { get => _selectedBlob; set => SetProperty(ref _selectedBlob, value); }

        public bool LoggedIn
        {
            get => _loggedIn;
            set { SetProperty(ref _loggedIn, value); RaiseCanExecuteChanged(); }
        }

        public bool Busy
        {
            get => _busy;
            set { SetProperty(ref _busy, value); RaiseCanExecuteChanged(); }
        }

        public bool CompetitionLoaded
        {
            get => _competitionLoaded;
            set { SetProperty(ref _competitionLoaded, value); RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Setting it only asks the listener; the value changes when MobileReceiveStateChanged
        /// arrives, so a request the listener ignores leaves it as it was.
        /// </summary>
        public bool Receiving
        {
            get => _receiving;
            set
            {
                _eventAggregator.GetEvent<ChangeMobileReceiveState>().Publish(value);
                OnPropertyChanged();
            }
        }

        public MobileViewViewModel(IMobileBlobService blobService, IWorkplaceService workplaceService, CloudLoginClient loginClient,
            IEventAggregator eventAggregator, INotifierService notifierService, IQueryDialogService queryDialogService,
            IFileService fileService, ILogger logger)
        {
            _blobService = blobService;
            _workplaceService = workplaceService;
            _loginClient = loginClient;
            _eventAggregator = eventAggregator;
            _notifierService = notifierService;
            _queryDialogService = queryDialogService;
            _fileService = fileService;
            _logger = logger;

            LoginCommand = new DelegateCommand(OnLogin, () => !LoggedIn && !Busy);
            LogoutCommand = new DelegateCommand(OnLogout, () => LoggedIn && !Busy);
            UpdateListCommand = new DelegateCommand(OnUpdateList, () => LoggedIn && !Busy);
            SendCurrentCompetitionCommand = new DelegateCommand(OnSendCurrentCompetition, () => LoggedIn && !Busy && CompetitionLoaded);
            SendPersonRegisterCommand = new DelegateCommand(OnSendPersonRegister, () => LoggedIn && !Busy);
            DownloadFileCommand = new DelegateCommand<BlobFileInfo>(OnDownloadFile, f => f != null && LoggedIn && !Busy);
            RemoveFileCommand = new DelegateCommand<BlobFileInfo>(OnRemoveFile, f => f != null && LoggedIn && !Busy);
            CancelCommand = new DelegateCommand(OnCancel, () => Busy);

            _eventAggregator.GetEvent<CompetitionLoadedEvent>().Subscribe(OnCompetitionLoaded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CompetitionClosedEvent>().Subscribe(OnCompetitionClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MobileReceiveStateChanged>().Subscribe(OnReceiveStateChanged, ThreadOption.UIThread);
        }

        private void RaiseCanExecuteChanged()
        {
            LoginCommand?.RaiseCanExecuteChanged();
            LogoutCommand?.RaiseCanExecuteChanged();
            UpdateListCommand?.RaiseCanExecuteChanged();
            SendCurrentCompetitionCommand?.RaiseCanExecuteChanged();
            SendPersonRegisterCommand?.RaiseCanExecuteChanged();
            DownloadFileCommand?.RaiseCanExecuteChanged();
            RemoveFileCommand?.RaiseCanExecuteChanged();
            CancelCommand?.RaiseCanExecuteChanged();
        }

        private void OnCompetitionLoaded(string na)
        {
            CompetitionLoaded = true;
        }

        private void OnCompetitionClosed(string na)
        {
            CompetitionLoaded = false;
        }

        private void OnReceiveStateChanged(bool running)
        {
            SetProperty(ref _receiving, running, nameof(Receiving));
        }

        private async void OnLogin()
        {
            CloudLoginResult login = null;
            Busy = true;
            try
            {
                login = await _loginClient.LoginAsync(UserName, Password, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
            }
            Password = null;
            Busy = false;

            if (login == null || !login.Success)
            {
                _notifierService.Error(Resources.MobileError_LoginFailed);
                return;
            }

            _blobSas = login.BlobSas;
            LoggedInUser = login.UserName;
            LicenseOwner = login.LicenseOwner;
            LoggedIn = true;
            _eventAggregator.GetEvent<LoggedInEvent>().Publish(login.QueueSas);
            await UpdateList();
        }

        /// <summary>
        /// The listener stops receiving on LoggedOutEvent and forgets the queue address.
        /// </summary>
        private void OnLogout()
        {
            _blobSas = null;
            Blobs.Clear();
            LoggedInUser = string.Empty;
            LicenseOwner = string.Empty;
            LoggedIn = false;
            _eventAggregator.GetEvent<LoggedOutEvent>().Publish(string.Empty);
        }

        private void OnCancel()
        {
            _cancelTokenSource?.Cancel();
        }

        private async void OnUpdateList()
        {
            await UpdateList();
        }

        private async Task UpdateList()
        {
            var (files, error) = await RunJob(Resources.Mobile_LoadingFiles, t => _blobService.ListBlobCompetitions(_blobSas, t));
            if (ShowError(error, Resources.MobileError_ListFilesFailed))
            {
                return;
            }
            Blobs.Clear();
            foreach (var file in files)
            {
                Blobs.Add(file);
            }
        }

        /// <summary>
        /// A competition already in the listed files is sent again only when the user agrees to
        /// overwrite it.
        /// </summary>
        private async void OnSendCurrentCompetition()
        {
            var competition = _workplaceService.GetCompetitionData();
            if (Blobs.Any(b => b.CompetitionId != null && b.CompetitionId == competition.CompetitionId))
            {
                _queryDialogService.YesNoConfirm(Resources.Mobile_ConfirmOverride, async () => await SendCompetition(competition));
            }
            else
            {
                await SendCompetition(competition);
            }
        }

        private async Task SendCompetition(Competition competition)
        {
            var error = await RunJob(Resources.Mobile_SendingCompetition, t => _blobService.SendCompetitionToBlob(
                _blobSas, _workplaceService.GetCurrentFilePath(), competition, _workplaceService.GetCourses(), t));
            if (!ShowError(error, Resources.MobileError_SendingFailed))
            {
                await UpdateList();
            }
        }

        private async void OnSendPersonRegister()
        {
            var error = await RunJob(Resources.Mobile_SendingPersonRegister, t => _blobService.SendPersonRegister(_blobSas, t));
            if (error == BlobErrors.FileNotFound)
            {
                _notifierService.Error(Resources.MobileError_PersonRegisterNotFound);
            }
            else if (!ShowError(error, Resources.MobileError_SendingFailed))
            {
                await UpdateList();
            }
        }

        /// <summary>
        /// The file is saved where the user chooses: the register as it is, a competition as the
        /// file of its own type.
        /// </summary>
        private void OnDownloadFile(BlobFileInfo file)
        {
            string filter = file.FileType == BlobFileInfo.FileTypeRegister ? "EResults Lite (*.db)|*.db"
                : file.FileType == BlobFileInfo.FileTypeXmlCompetition ? "EResults Lite (*.xml)|*.xml"
                : "EResults Lite (*.json)|*.json";
            _fileService.SaveFileDialog(filter, async path =>
            {
                var error = await RunJob(Resources.Mobile_DownloadingFile, t => _blobService.DownloadFile(_blobSas, path, file, t));
                ShowError(error, Resources.MobileError_LoadingFailed);
            });
        }

        private void OnRemoveFile(BlobFileInfo file)
        {
            _queryDialogService.YesNoConfirm(Resources.Mobile_ConfirmFileRemoval, async () =>
            {
                var error = await RunJob(Resources.Mobile_RemovingFile, t => _blobService.DeleteBlobCompetition(_blobSas, file, t));
                if (!ShowError(error, Resources.MobileError_RemoveFailed))
                {
                    await UpdateList();
                }
            });
        }

        private async Task<T> RunJob<T>(string progressText, Func<CancellationToken, Task<T>> job)
        {
            _cancelTokenSource = new CancellationTokenSource();
            ProgressText = progressText;
            Busy = true;
            try
            {
                return await job(_cancelTokenSource.Token);
            }
            finally
            {
                Busy = false;
                ProgressText = string.Empty;
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;
            }
        }

        /// <summary>
        /// Shows the text for an error and tells whether there was one; UnknownError shows the
        /// failure text of the job.
        /// </summary>
        private bool ShowError(BlobErrors error, string failedText)
        {
            switch (error)
            {
                case BlobErrors.None:
                    return false;
                case BlobErrors.Cancelled:
                    _notifierService.Warning(Resources.MobileError_OperationCancelled);
                    break;
                case BlobErrors.FileNotFound:
                    _notifierService.Error(Resources.MobileError_FileNotFound);
                    break;
                case BlobErrors.NoCourses:
                    _notifierService.Error(Resources.MobileError_NoCourses);
                    break;
                case BlobErrors.NoRastilippuKey:
                    _notifierService.Error(Resources.Menu_EnterFinnishOrienteeringServiceKey);
                    break;
                case BlobErrors.NotAuthorized:
                    _notifierService.Error(Resources.MobileError_NotAuthorized);
                    break;
                case BlobErrors.TooManyFiles:
                    _notifierService.Error(Resources.MobileError_TooManyFiles);
                    break;
                default:
                    _notifierService.Error(failedText);
                    break;
            }
            return true;
        }
    }
}
