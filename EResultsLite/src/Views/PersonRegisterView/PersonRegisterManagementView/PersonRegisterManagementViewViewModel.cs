/*
 * Drives the person register management screen by holding the state its view binds to (selected
 * import source, progress flag, cancel availability and status text) and turning four commands
 * into calls on the import/export and register services. Import, export and clear each publish
 * PersonRegisterBusyEvent with true before the work and false after it, set the progress text, and
 * report through the notifier. Import and export share Finished, which reads CanCancel as a
 * marker: if it is still true when the service returns, the run completed; if a cancel press
 * cleared it, the run is reported as cancelled.
 */
using System.Collections.Generic;
using System.Linq;
using EResultsLite.Common;
using EResultsLite.Events;
using EResultsLite.PersonRegister;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Commands;
using EResultsLite.Properties;
using System;

namespace EResultsLite.Views.PersonRegisterView.PersonRegisterManagementView
{
public class PersonRegisterManagementViewViewModel : BindableBase
{
    private readonly IPersonRegisterImportExportService _importService;
    private readonly IPersonRegisterService _personRegisterService;
    private readonly IEventAggregator _eventAggregator;
    private readonly INotifierService _notifierService;
    private readonly IQueryDialogService _queryDialogService;
    private readonly IFileService _fileService;
    private PersonRegisterImportTypes _selectedImportType;
    /// <summary>
    /// Besides enabling the cancel button, this flag is read by Finished to tell a cancelled run
    /// from a completed one.
    /// </summary>
    private bool _canCancel;
    private bool _importInProgress;
    private string _importStatusText;
    public DelegateCommand ImportCommand { get; }
    public DelegateCommand ClearRegisterCommand { get; }
    public DelegateCommand CancelImportCommand { get; }
    public DelegateCommand ExportRegisterCommand { get; }
    public Dictionary<PersonRegisterImportTypes, string> ImportTypes { get; }

    public PersonRegisterImportTypes SelectedImportType
    {
        get { return _selectedImportType; }
        set { SetProperty(ref _selectedImportType, value); }
    }

    public bool CanCancel
    {
        get { return _canCancel; }
        set { SetProperty(ref _canCancel, value); }
    }

    public bool ImportInProgress
    {
        get { return _importInProgress; }
        set { SetProperty(ref _importInProgress, value); }
    }

    public string ImportStatusText
    {
        get { return _importStatusText; }
        set { SetProperty(ref _importStatusText, value); }
    }

    public PersonRegisterManagementViewViewModel(IPersonRegisterImportExportService importService,
        IPersonRegisterService personRegisterService, IEventAggregator eventAggregator,
        INotifierService notifierService, IQueryDialogService queryDialogService, IFileService fileService)
    {
        _importService = importService;
        _personRegisterService = personRegisterService;
        _eventAggregator = eventAggregator;
        _notifierService = notifierService;
        _queryDialogService = queryDialogService;
        _fileService = fileService;
        ImportCommand = new DelegateCommand(OnImportButtonPress);
        CancelImportCommand = new DelegateCommand(OnCancelImportButtonPress);
        ClearRegisterCommand = new DelegateCommand(OnClearButtonPress);
        ExportRegisterCommand = new DelegateCommand(OnExportButtonPress);
        ImportTypes = GetImportTypes();
        // Preselects the first type the dictionary enumerates; First needs at least one entry, and
        // GetImportTypes supplies two.
        SelectedImportType = ImportTypes.First().Key;
    }

    private void OnCancelImportButtonPress()
    {
        // Cleared before the service is cancelled so that, when the awaited import or export
        // returns, Finished shows the cancelled notice instead of the ready or error notice.
        this.CanCancel = false;
        _importService.CancelImport();
        ImportStatusText = Resources.CancellingImport;
    }

    private void OnClearButtonPress()
    {
        // The body runs only when the dialog service invokes this callback; clearing offers no
        // cancel, so CanCancel is set false and the result is reported here directly instead of
        // through Finished.
        _queryDialogService.YesNoConfirm(Resources.ConfirmRegisterClear, async () =>
        {
            _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Publish(true);
            CanCancel = false;
            ImportInProgress = true;
            ImportStatusText = Resources.ClearingRegister;
            await _personRegisterService.ClearRegisterAsync();
            ImportInProgress = false;
            _notifierService.Info(Resources.RegisterCleared);
            _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Publish(false);
        });
    }

    private void OnImportButtonPress()
    {
        // Only the CSV source needs a file, whose chosen path the dialog passes to DoImport as its
        // callback; the online source goes straight to DoImport with an empty path.
        if (SelectedImportType == PersonRegisterImportTypes.EResultsLiteCsv)
            _fileService.OpenFileDialog("EResults Lite CSV (*.csv)|*.csv", DoImport);
        else
            DoImport(string.Empty);
    }

    private void OnExportButtonPress()
    {
        _fileService.SaveFileDialog("EResults Lite CSV (*.csv)|*.csv", DoExport);
    }

    private async void DoExport(string filePath)
    {
        _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Publish(true);
        CanCancel = true;
        ImportInProgress = true;
        ImportStatusText = Resources.ExportingRegister;
        // The service returns an error text that is null, empty or whitespace on success, and
        // Finished turns it into the matching notice.
        Finished(await _importService.ExportAsync(filePath), Resources.ExportReady, Resources.ExportCancelled);
    }

    private async void DoImport(string filePath)
    {
        _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Publish(true);
        CanCancel = true;
        ImportInProgress = true;
        ImportStatusText = Resources.ImportingRegister;
        Finished(await _importService.ImportAsync(SelectedImportType, filePath), Resources.ImportReady, Resources.ImportCancelled);
    }

    /// <summary>
    /// Example: with CanCancel still true, a null error gives the ready notice and an error of "x"
    /// gives an error notice showing "x"; after a cancel press the cancelled notice appears
    /// whatever the error holds.
    /// </summary>
    private void Finished(string error, string ready, string cancelled)
    {
        if (CanCancel)
        {
            if (string.IsNullOrWhiteSpace(error))
            {
                _notifierService.Info(ready);
            }
            else
            {
                _notifierService.Error(error);
            }
        }
        else
        {
            _notifierService.Info(cancelled);
        }

        ImportInProgress = false;
        _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Publish(false);
    }

    private static Dictionary<PersonRegisterImportTypes, string> GetImportTypes() => new Dictionary<PersonRegisterImportTypes, string>
    {
        {PersonRegisterImportTypes.Irma, "SSL Irma henkilörekisteri (online)"},
        {PersonRegisterImportTypes.EResultsLiteCsv, $"EResults Lite ({Resources.CsvFile})"}
    };
}
}
