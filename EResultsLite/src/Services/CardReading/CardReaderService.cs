/*
 * Starts and stops a serial card reader according to the selected reader type and COM port, and
 * publishes each parsed card as a CardReadEvent. The lifecycle follows Prism events: loading a
 * competition starts the reader, closing it stops it, a settings change restarts it, and a busy
 * person register pauses it and then resumes it. Emit-style readers run through EmitControl.
 * SportIdent readers run through a Handler that is created inside a callback published with
 * SportIdentControlParentRequestEvent. Both paths end in OnEmitCardRead, which uses the parser
 * chosen at start. The class also acts as the readers' ILogProvider.
 */
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Events;
using EResultsLite.Mapping;
using EResultsLite.Services.Interfaces;
using EResults.CardDataManagement.DataParser;
using EResults.CardDataManagement.Model;
using EResults.EmitReader;
using EResults.UtilityClasses;
using EResults.UtilityClasses.Interfaces;
using Prism.Events;
using SPORTidentReader;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace EResultsLite.Services.CardReading
{
    public class CardReaderService : ICardReaderService, ILogProvider
    {
        private readonly ICardReaderSettingsService _settingsService;
        private readonly INotifierService _notifierService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private readonly IProvideCalculation _calculations;

        private EmitControl _emitControl;
        private Handler _siHandler;
        /// <summary>
        /// Chosen in StartCardReader before the reader starts; OnEmitCardRead parses every card
        /// with it.
        /// </summary>
        private ICardDataParser _cardDataParser;
        /// <summary>
        /// True only after a reader's Start returned success; StopCardReader clears it.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set when a busy person register paused a running reader, so the reader is restarted when
        /// the register is no longer busy; the restart clears it.
        /// </summary>
        private bool _wasStarted;

        public CardReaderService(ICardReaderSettingsService settingsService,
                                 INotifierService notifierService,
                                 IEventAggregator eventAggregator,
                                 IProvideCalculation calculations,
                                 ILogger logger)
        {
            _settingsService = settingsService;
            _notifierService = notifierService;
            _eventAggregator = eventAggregator;
            _calculations = calculations;
            _logger = logger;
            // Settings changes, competition loads and register-busy notifications are handled on a
            // background thread; competition close runs on the UI thread.
            _eventAggregator.GetEvent<CardReaderSettingsChangedEvent>()
                .Subscribe(OnCardReaderSettingsChanged, ThreadOption.BackgroundThread);

            _eventAggregator.GetEvent<CompetitionLoadedEvent>()
                .Subscribe(OnCompetitionLoaded, ThreadOption.BackgroundThread);

            _eventAggregator.GetEvent<CompetitionClosedEvent>()
                .Subscribe(OnCompetitionClosed,
                ThreadOption.UIThread);

            _eventAggregator.GetEvent<PersonRegisterBusyEvent>().Subscribe(OnPersonRegisterBusy, ThreadOption.BackgroundThread);

        }

        /// <summary>
        /// When busy, a running reader is stopped with a status event so the UI shows it as
        /// disconnected, and the pause is remembered. When not busy, the reader is restarted only
        /// if such a pause had happened.
        /// </summary>
        private void OnPersonRegisterBusy(bool busy)
        {
            if (busy)
            {
                if (_started)
                {
                    // We want to stop card reader to avoid confusion in case
                    // we execute actions on person register repository
                    StopCardReader(true);
                    _wasStarted = true;
                }
            }
            else if (_wasStarted)
            {
                _wasStarted = false;
                StartCardReader();
            }

        }

        public void TryConnect()
        {
            // StopCardReader uses ?. on both readers, so this also works as a plain start when
            // nothing is running.
            StopCardReader();
            StartCardReader();
        }

        public void Reset()
        {
            _logger.Info("Card Reader Reset Requested");
            TryConnect();
        }

        private void OnCompetitionLoaded(string na)
        {
            StartCardReader();
        }

        private void OnCompetitionClosed(string na)
        {
            StopCardReader();
        }

        private void OnCardReaderSettingsChanged(string na)
        {
            StopCardReader();
            StartCardReader();
        }

        private void StopCardReader(bool notifyStatus = false)
        {
            _logger.Info("CardReaderService : StopCardReader()");
            // Both reader kinds are stopped and released whichever one was active, so a later
            // start always builds a new reader object.
            _emitControl?.Stop();
            _emitControl = null;
            _siHandler?.Stop();
            _siHandler = null;
            _started = false;
            // The disconnected status is published only on request; the values come from current
            // settings, not from the reader that was running.
            if (notifyStatus)
            {
                _eventAggregator.GetEvent<CardReaderStatusChangedEvent>().Publish(new CardReaderStatusChangedEventArgs
                {
                    CardReaderType = CardTypeMapper.UiCardReaderTypeToCardReaderType(_settingsService.GetSelectedCardReaderType()),
                    ComPort = _settingsService.GetSelectedComPort(),
                    Connected = false
                });
            }
        }

        private void StartCardReader()
        {
            _logger.Info("CardReaderService : StartCardReader()");
            // Unrecognized reader types hit the default branch and return without changing the
            // parser or starting anything.
            var cardReader = _settingsService.GetSelectedCardReaderType();
            switch (cardReader)
            {
                case CardReaderTypeUi.SportIdent38400:
                    _cardDataParser = CardDataParserFactory.CreateParser(CardReaderType.SportIdent);
                    // The two SportIdent types share a parser and differ only in the baud rate
                    // string passed to the handler.
                    StartSportIdentReader("38400");
                    break;
                case CardReaderTypeUi.SportIdent4800:
                    _cardDataParser = CardDataParserFactory.CreateParser(CardReaderType.SportIdent);
                    StartSportIdentReader("4800");
                    break;
                case CardReaderTypeUi.EmitMtr:
                    // The parser factory has no parser for this reader's cards, so no reader is
                    // started and the start is reported as failed.
                    try
                    {
                        _cardDataParser = CardDataParserFactory.CreateParser(CardReaderType.EmitMtr);
                    }
                    catch (NotImplementedException)
                    {
                        PublishReaderStartStatus(CardReaderType.EmitMtr, _settingsService.GetSelectedComPort(), false);
                    }
                    break;
                case CardReaderTypeUi.Emit250:
                    {
                        _cardDataParser = CardDataParserFactory.CreateParser(CardReaderType.Emit250);
                        StartEmitReader(CardReaderType.Emit250, EmitControl.BadgeTypes.Finish);
                    }
                    break;
                // Both of these readers use the Emitag parser and the Start badge type; the
                // Emit250 reader uses the Finish badge type.
                case CardReaderTypeUi.EmitEScan:
                case CardReaderTypeUi.EmitEmitagEcu:
                    {
                        _cardDataParser = CardDataParserFactory.CreateParser(CardReaderType.EmitEmitag);
                        StartEmitReader(CardReaderType.EmitEmitag, EmitControl.BadgeTypes.Start);
                    }
                    break;
                default:
                    return;
            }
        }

        private void PublishReaderStartStatus(CardReaderType cardReaderType, short port, bool success)
        {
            // The user is told only about failures, but a status event with the Connected flag is
            // published either way.
            if (!success)
                _notifierService.Info(Properties.Resources.CardReaderStartFailed);

            _eventAggregator.GetEvent<CardReaderStatusChangedEvent>().Publish(new CardReaderStatusChangedEventArgs
            {
                CardReaderType = cardReaderType,
                ComPort = port,
                Connected = success
            });
        }

        /// <summary>
        /// Reads the port from settings, wires the read and error callbacks, starts EmitControl
        /// with the calculations provider, and records whether the start succeeded.
        /// </summary>
        private void StartEmitReader(CardReaderType cardReaderType, EmitControl.BadgeTypes badgeType)
        {
            var port = _settingsService.GetSelectedComPort();
            _emitControl = new EmitControl
            {
                LogProvider = this,
                TimingAccuracy = 1000, // No connection to event manager
                Mode = EmitControl.ReadModes.LaunchStation,
                CardLogFilePath = _settingsService.GetCardLogFilePath(),
                CardLogFileBackupPath = string.Empty, // Not in use
                CardReadEventListener = OnEmitCardRead,
                CardReadErrorEventListener = OnEmitCardError,
                BadgeType = badgeType,
                PortNumber = port
            };

            var started = _emitControl.Start(_calculations);
            PublishReaderStartStatus(cardReaderType, port, started);
            _started = started;
        }

        private void OnEmitCardError(object sender, ReadErrorEventArgs e)
        {
            _notifierService.Error(Properties.Resources.ErrorWhileReadingCard);
        }

        private void OnEmitCardRead(object sender, EmitControl.CardEventArgs e)
        {
            try
            {

                // The parsed card also carries the unparsed reader text in RawCardData before it
                // is published.
                var cardData = _cardDataParser.Parse(e.BadgeData);
                cardData.RawCardData = e.CardOriginalContent;
                _eventAggregator.GetEvent<CardReadEvent>().Publish(cardData);
            }
            catch (Exception ex)
            {
                // Parse failures are logged together with the raw badge text, so the failing card
                // can be inspected.
                _logger.Error(MethodBase.GetCurrentMethod(), e.BadgeData, ex);
                // Badge text that contains a double quote followed by -000 gets the
                // InvalidCardData2 warning; any other parse failure gets the InvalidCardData
                // error.
                if (e.BadgeData.Contains("\"-000"))
                {
                    _notifierService.Warning(Properties.Resources.InvalidCardData2);
                }
                else
                {
                    _notifierService.Error(Properties.Resources.InvalidCardData);
                }
            }
        }

        private void StartSportIdentReader(string baudRate)
        {
            // The Handler needs a control supplied by whoever handles this event. If no one
            // subscribes, no handler is created and _started is left unchanged.
            _eventAggregator.GetEvent<SportIdentControlParentRequestEvent>().Publish(control =>
            {
                _siHandler = new Handler(
                    control,
                    OnSportIdentCardReadError,
                    OnSportIdentCardRead,
                    _settingsService.GetCardLogFilePath(),
                    baudRate,
                    1000, // No connection to event manager
                    this);

                var port = _settingsService.GetSelectedComPort();
                // The port is kept as a short in settings and widened to int for the handler.
                _siHandler.SetComport(port);
                var started = _siHandler.Start();
                PublishReaderStartStatus(CardReaderType.SportIdent, port, started);
                _started = started;

            });
        }

        private void OnSportIdentCardReadError(string no, string desc)
        {
            // Errors that arrive while the reader is marked stopped are dropped without logging or
            // notifying.
            if (!_started)
                return;
            _logger.Error(MethodBase.GetCurrentMethod(), "SportIdent card read error. no: " + no + ", desc: " + desc);
            _notifierService.Error(Properties.Resources.ErrorWhileReadingCard);
        }

        private void OnSportIdentCardRead(SPORTidentData siData)
        {
            // Converts the SportIdent data to an Emit block and its text form, so SportIdent cards
            // go through the same parse and publish path as Emit cards.
            OnEmitCardRead(this, new EmitControl.CardEventArgs(siData.getDataAsEmitBlock(), siData.ToString(), null));
        }

        // EResults.UtilityClasses.ILogProvider
        public void FireLog(string description)
        {
            _logger.Info(description);
        }

        // EResults.UtilityClasses.ILogProvider
        public void Log(MethodBase method, Exception ex)
        {
            _logger.Error(method, ex);
        }
    }
}
