/*
 * Declares Prism PubSubEvent types that are published and subscribed through the event aggregator,
 * plus the payload classes several of them carry. Many request payloads hold a delegate, so the
 * subscriber that handles the request answers by invoking it rather than by returning a value.
 */
using EResults.CardDataManagement.DataParser;
using EResults.CardDataManagement.Model;
using EResultsLite.DTO;
using EResultsLite.Helpers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using EResultsLite.Common.Model;
using EResultsLite.Rastilippu;
using EResults.CardDataManagement;
using System.Windows.Forms;
using EResultsLite.Views.ProgressDialog;
using Course = EResultsLite.Common.Model.Course;
using Person = EResultsLite.DTO.Person;
using Control = System.Windows.Forms.Control;

namespace EResultsLite.Events
{
    public class IofImportRequestEvent : PubSubEvent<IofImportRequestObject> { }

    public class IofImportRequestObject
    {
        /// <summary>
        /// Handlers answer through this delegate, which takes a string and an int that may be null.
        /// </summary>
        public Action<string, int?> Callback { get; set; }
    }

    public class LoggedInEvent : PubSubEvent<string>
    {
        
    }

    public class LoggedOutEvent : PubSubEvent<string>
    {
       
    }

    public class MobileRegistrationsReceived : PubSubEvent<string>
    {
        
    }

    public class ChangeMobileReceiveState : PubSubEvent<bool>
    {
    }

    public class MobileReceiveStateChanged : PubSubEvent<bool>
    {        
    }

    public class NewCourseWasCreated : PubSubEvent<string>
    {
    }

    /// <summary>
    /// The payload here is an IProgressWorker object, while the started and finished events below
    /// carry only strings.
    /// </summary>
    public class ProgressDialogWorkRequiredEvent : PubSubEvent<IProgressWorker> { }
    public class ProgressDialogStartedEvent : PubSubEvent<string> { }
    public class ProgressDialogFinishedEvent : PubSubEvent<string> { }

    public class SettingChangedEvent : PubSubEvent<string> { }

    #region saveFilePathRequest events
    public class NewSPCompetitionFileRequestEvent : PubSubEvent<Competition> { }

    public class CompetitionAttachedToSPEventEvent : PubSubEvent<string> { }

    public class CompetitionDetachedFromSPEventEvent : PubSubEvent<string> { }

    public class RegistrationsFetchStartedEvent : PubSubEvent<string> { }

    /// <summary>
    /// The payload is the fetched list itself; the failure case goes through a separate event that
    /// carries SPErrors instead.
    /// </summary>
    public class RegistrationsFetchedEvent : PubSubEvent<List<SPRegistration>> { }

    public class RegistrationsFetchFailedEvent : PubSubEvent<SPErrors> { }

    public class StopBackgroundRastilippuSenderEvent : PubSubEvent<string> { }

    public class CompetitionSavingEvent : PubSubEvent<string> { }

    public class CompetitionSavedEvent : PubSubEvent<string> { }

    public class CompetitionDataUpdatedEvent : PubSubEvent<string> { }

    public class CompetitorCountsChangedEvent : PubSubEvent<string>
    {

    }
    #endregion

    //Add result
    #region Add result events
    public class NewCourseResultEvent : PubSubEvent<NewCourseResultEventData> { }

    /// <summary>
    /// Bundles the result with the course and the competition it belongs to in one payload.
    /// </summary>
    public class NewCourseResultEventData
    {
        public CourseResult Result { get; set; }

        public Course Course { get; set; }

        public Competition Competition { get; set; }
    }
    #endregion

    #region CardReader events
    public class CardReadEvent : PubSubEvent<CardData> { }

    public class CardReadResultEvent : PubSubEvent<CardData> { }

    public class CardReadStartEvent : PubSubEvent<CardData> { }

    public class CardReaderStatusChangedEvent : PubSubEvent<CardReaderStatusChangedEventArgs> { }

    public class CardReaderStatusChangedEventArgs
    {
        public bool Connected { get; set; }

        public short ComPort { get; set; }

        public CardReaderType CardReaderType { get; set; }
    }

    /// <summary>
    /// The payload is an Action taking a Windows Forms Control, so the subscriber hands a control
    /// to that delegate.
    /// </summary>
    public class SportIdentControlParentRequestEvent : PubSubEvent<Action<Control>> { }

    public class CardReaderSettingsChangedEvent : PubSubEvent<string> { }
    #endregion

    public class FocusEvent : PubSubEvent<string> { }

    /// <summary>
    /// T appears nowhere in the payload, but Prism tells events apart by their closed type, so
    /// ModelUpdated&lt;A&gt; and ModelUpdated&lt;B&gt; are separate channels that share the
    /// ModelUpdatedEvent payload.
    /// </summary>
    public class ModelUpdated<T> : PubSubEvent<ModelUpdatedEvent> { }

    /// <summary>
    /// UpdatedObject and OriginalValue are typed object, so subscribers must cast them themselves.
    /// </summary>
    public class ModelUpdatedEvent
    {
        public string PropertyName { get; set; }

        public object UpdatedObject { get; set; }

        public object OriginalValue { get; set; }

        public string Identifier { get; set; }
    }

    public class CoursesModifiedEvent : PubSubEvent<string> { }

    public class CompetitionClosedEvent : PubSubEvent<string> { }

    public class NewCardResultEvent : PubSubEvent<NewCardResultEventObject> { }

    public class NewCardResultEventObject
    {
        public Guid PersonId { get; set; }
        public bool AddToRegister { get; set; }
        public Person UpdateRegisterData { get; set; }
        public string Course { get; set; }
    }
    //File
    #region File menu event 
    public class SaveFilePathRequestEvent : PubSubEvent<FileRequestObject> { }

    public class OpenFilePathRequestEvent : PubSubEvent<FileRequestObject> { }

    /// <summary>
    /// Shared by both the open and the save path requests; FileFilter is a plain string, and the
    /// value goes back through Callback.
    /// </summary>
    public class FileRequestObject
    {
        public string FileFilter { get; set; }
        public Action<string> Callback { get; set; }
    }

    public class FolderSelectRequestEvent : PubSubEvent<Action<string>> { }

    public class CloseProgramRequestEvent : PubSubEvent<string> { }

    /// <summary>
    /// The payload is a value tuple of a Competition and an Action taking a string and a
    /// Competition, so a handler receives both and answers through the second item.
    /// </summary>
    public class NewCompetitionFileRequestEvent : PubSubEvent<(Competition, Action<string, Competition>)> { }

    public class OpenCompetitionFileRequestEvent : PubSubEvent<Action<string>> { }

    public class SaveCompetitionFileAsRequestEvent : PubSubEvent<Action<string>> { }

    public class PrintTestPrintEvent : PubSubEvent<string>
    {
    }

    public class ShowSimulatorWindowEvent : PubSubEvent<string> { }

    public class CompetitionLoadingEvent : PubSubEvent<string>
    {
    }

    public class CompetitionLoadedEvent : PubSubEvent<string> { }

    public class CompetitorsImportedEvent : PubSubEvent<string> { }

    public class SuunnistajanPalveluActivatedEvent : PubSubEvent<string>
    {
    }

    public class CoursesImportedEvent : PubSubEvent<string> { }

    #endregion

    public class PersonRegisterBusyEvent : PubSubEvent<bool> { }

    #region Confirm request events
    public class ConfirmRequestEvent : PubSubEvent<ConfirmObject> { }

    /// <summary>
    /// MessageBoxButton and MessageBoxImage are the System.Windows types, not the Windows Forms
    /// ones. ConfirmedCallback takes no arguments, so invoking it can only signal that confirmation
    /// happened.
    /// </summary>
    public class ConfirmObject
    {
        public string Message { get; set; }
        public MessageBoxButton Buttons { get; set; }
        public MessageBoxImage Image { get; set; }
        public Action ConfirmedCallback { get; set; }
    }
    
    public class ConfirmWithResultRequestEvent : PubSubEvent<ConfirmWithResultObject> { }

    /// <summary>
    /// Unlike ConfirmObject this has no Image, and its callback receives a bool? that can be true,
    /// false or null.
    /// </summary>
    public class ConfirmWithResultObject
    {
        public string Message { get; set; }
        public MessageBoxButton Buttons { get; set; }
        public Action<bool?> ConfirmedCallback { get; set; }
    }
    #endregion

    public class TextQueryEvent : PubSubEvent<TextQueryObject> { }

    public class TextQueryObject
    {
        public string Title { get; set; }

        public Action<string> SelectedTextCallback { get; set; }
    }

    public class TipDialogEvent : PubSubEvent<TipDialogEventData> { }

    /// <summary>
    /// DontShowAgainProperty is held as a string name, and TipDismissed is a parameterless Action
    /// for the subscriber to invoke.
    /// </summary>
    public class TipDialogEventData
    {
        public string TipText { get; set; }
        public string DontShowAgainProperty { get; set; }
        public Action TipDismissed { get; set; }
    }

    public class SelectedChangedEvent : PubSubEvent<string> { }

    //Add result
    #region
    public class NewManualResultEvent : PubSubEvent<Person> { }

    public class ShowSplitTimesWindowEvent : PubSubEvent<Guid> { }

    public class ShowNewResultWindow : PubSubEvent<CardData> { }

    public class NewResultDataEvent : PubSubEvent<Guid> { }

    //Manual results print preview
    public class ManualResultsPrintEvent : PubSubEvent<Guid> { }

    public class ProgramOpenedEvent : PubSubEvent<string> { }

    public class ActiveTabChangedEvent : PubSubEvent<ActiveTab> { }

    public class BackgroundSaverStopRequestEvent : PubSubEvent<Action> { }

    public class PersonAddedEvent : PubSubEvent<Person> { }

    public class PersonUpdatedEvent : PubSubEvent<Person> { }
    #endregion
}
