/*
 * Keeps the card reader type and COM port in Settings.Default, lists the available COM ports, and
 * builds the path of the daily card log. Both setters save the settings and publish
 * CardReaderSettingsChangedEvent with an empty payload, which CardReaderService handles by
 * restarting the reader.
 */
using EResults.CardDataManagement.DataParser;
using EResults.UtilityClasses;
using Prism.Events;
using EResultsLite.Common.Logger;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EResultsLite.Events;
using EResultsLite.Properties;

namespace EResultsLite.Services.CardReading
{
    public class CardReaderSettingsService : ICardReaderSettingsService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;

        public CardReaderSettingsService(IEventAggregator eventAggregator, ILogger logger)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;
        }
        public async Task<IEnumerable<ComPort>> GetAllComPortsAsync()
        {
            // Port enumeration runs on the thread pool so the caller is not blocked. The saved
            // port is listed too when the machine lacks it now, so it can still be shown and changed.
            var ports = (await Task.Run(ComPortHandler.LoadComPorts)).ToList();
            var selectedPort = GetSelectedComPort();
            if (ports.All(p => p.Port != selectedPort))
                ports.Add(new ComPort { Port = selectedPort });
            return ports.OrderBy(p => p.Port);
        }

        public string GetCardLogFilePath()
        {
            try
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                if (!baseDir.EndsWith("\\"))
                    baseDir += "\\";
                baseDir += "\\CardLogFiles\\";
                // The CardLogFiles directory is created on first use if it does not exist.
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }

                var today = DateTime.Today;
                // Start new file every day
                var path =
                    $"{baseDir}{today.Year}{today.Month:00}{today.Day:00}.log";
                return path;
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                // On any failure the error is logged and an empty path is returned, which the
                // readers then receive as their log file path.
                return string.Empty;
            }
        }

        public CardReaderTypeUi GetSelectedCardReaderType()
        {
            // The stored int is turned back into the enum through its string; if parsing fails,
            // Emit250 is returned.
            if (Enum.TryParse(Settings.Default.CardReaderType.ToString(), out CardReaderTypeUi type))
                return type;
            return CardReaderTypeUi.Emit250;
        }

        public short GetSelectedComPort()
        {
            return Settings.Default.CardReaderComPort;
        }

        public void SetCardReaderType(CardReaderTypeUi type)
        {
            // The type is stored as its int value, which GetSelectedCardReaderType reads back.
            Settings.Default.CardReaderType = (int)type;
            Settings.Default.Save();
            _eventAggregator.GetEvent<CardReaderSettingsChangedEvent>().Publish(string.Empty);
        }

        public void SetComPort(ComPort comPort)
        {
            Settings.Default.CardReaderComPort = comPort.Port;
            Settings.Default.Save();
            _eventAggregator.GetEvent<CardReaderSettingsChangedEvent>().Publish(string.Empty);
        }
    }
}
