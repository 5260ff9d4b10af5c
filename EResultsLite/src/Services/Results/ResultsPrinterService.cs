/*
 * Prints results and card punches through a printer chosen from plugins, reacting to Prism events
 * on background threads. A built-in do-nothing printer is the default and stands for "not in use";
 * every event handler returns early while it is selected. Automatic printing follows the
 * configured trigger: card reads print punches only for AtPunch and new results print only for
 * AtResult, while manual and test prints ignore the trigger. Printing and selection share one
 * lock, so prints run one at a time and a print failure is logged and shown as an error instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Events;
using EResultsLite.PluginInterfaces;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using CardData = EResultsLite.PluginInterfaces.CardData;

namespace EResultsLite.Services.Results
{
    public class ResultsPrinterService : IResultsPrinterService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IResultsService _resultsService;
        private readonly IPluginsService _pluginsService;
        private readonly ISettingsService _settingsService;
        private readonly INotifierService _notifierService;
        private readonly ILogger _logger;
        /// <summary>
        /// Serialises printer calls and printer selection across the background event threads.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Starts as the do-nothing printer and changes only in GetPrintersAsync, from the saved
        /// name, or in SelectPrinter.
        /// </summary>
        private IResultsPrinter _selectedPrinter;
        /// <summary>
        /// Null until the first GetPrintersAsync call, then cached for every later call.
        /// </summary>
        private List<IResultsPrinter> _printers;

        public ResultsPrinterService(
            IResultsService resultsService, 
            IEventAggregator eventAggregator, 
            IPluginsService pluginsService,
            ISettingsService settingsService,
            INotifierService notifierService,
            ILogger logger)
        {
            _resultsService = resultsService;
            _eventAggregator = eventAggregator;
            _pluginsService = pluginsService;
            _settingsService = settingsService;
            _notifierService = notifierService;
            _logger = logger;
            _selectedPrinter = new EmptyResultsPrinter();

            _eventAggregator.GetEvent<CardReadResultEvent>().Subscribe(OnCardRead, ThreadOption.BackgroundThread );
            _eventAggregator.GetEvent<NewResultDataEvent>().Subscribe(OnNewResult, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<ManualResultsPrintEvent>().Subscribe(OnManualPrint, ThreadOption.BackgroundThread);
            _eventAggregator.GetEvent<PrintTestPrintEvent>().Subscribe(OnTestPrint, ThreadOption.BackgroundThread);
        }

        private void OnTestPrint(string na)
        {
            // An exact type comparison, so only the private do-nothing printer is skipped.
            if (_selectedPrinter.GetType() == typeof(EmptyResultsPrinter))
            {
                return;
            }
            lock (_lock)
            {
                try
                {
                    _selectedPrinter.PrintTestPrint();
                }
                catch (Exception e)
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                    _notifierService.Error(Resources.PrintingFailed);
                }
            }
        }

        private void OnNewResult(Guid personId)
        {
            if (_selectedPrinter.GetType() == typeof(EmptyResultsPrinter))
            {
                return;
            }
            // Only the AfterResults trigger prints on a new result; punches are printed from
            // OnCardRead under AtPunch.
            if (_settingsService.GetPrintTrigger() != SettingsService.PrintTrigger.AfterResults)
            {
                return;
            }
            var result = _resultsService.GetResult(personId);
            // A person without a result prints nothing and raises no error.
            if (result != null)
            {
                lock (_lock)
                {
                    try
                    {
                        _selectedPrinter.PrintResults(result);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                        _notifierService.Error(Resources.PrintingFailed);
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as OnNewResult without the trigger check, so a print the user asks for works
        /// under any trigger setting.
        /// </summary>
        private void OnManualPrint(Guid personId)
        {
            if (_selectedPrinter.GetType() == typeof(EmptyResultsPrinter))
            {
                return;
            }
            var result = _resultsService.GetResult(personId);
            if (result != null)
            {
                lock (_lock)
                {
                    try
                    {
                        _selectedPrinter.PrintResults(result);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                        _notifierService.Error(Resources.PrintingFailed);
                    }
                }
            }
        }

        private void OnCardRead(EResults.CardDataManagement.Model.CardData cardData)
        {
            if (_selectedPrinter.GetType() == typeof(EmptyResultsPrinter))
            {
                return;
            }
            if (_settingsService.GetPrintTrigger() != SettingsService.PrintTrigger.AtPunch)
            {
                return;
            }
            lock (_lock)
            {
                try
                {
                    _selectedPrinter.PrintCardData(GetCardData(cardData));
                }
                catch (Exception e)
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), e);
                    _notifierService.Error(Resources.PrintingFailed);
                }
            }
        }

        /// <summary>
        /// Resolves plugins once and caches the list, so the saved printer name is applied only on
        /// the first call. The saved name, if any, is matched against PrinterName; an unknown name
        /// leaves the current selection unchanged.
        /// </summary>
        public async Task<IEnumerable<IResultsPrinter>> GetPrintersAsync()
        {
            if (_printers != null)
            {
                return _printers;
            }

            var plugins = await _pluginsService.ResolvePluginsAsync<IResultsPrinter>();
            // The currently selected printer, the do-nothing one unless SelectPrinter ran first,
            // heads the list as the "not in use" choice.
            _printers = new List<IResultsPrinter>() { _selectedPrinter };
            _printers.AddRange(plugins);
            var settingsPrinter = _settingsService.GetPrinterName();

            if (!string.IsNullOrWhiteSpace(settingsPrinter))
            {
                // The first printer with an exactly equal name wins, so among duplicate names the
                // earlier entry is chosen.
                var printer = _printers.FirstOrDefault(p => p.PrinterName == settingsPrinter);
                if (printer != null)
                {
                    _selectedPrinter = printer;
                }
            }
            return _printers;
        }

        public IResultsPrinter GetSelectedPrinter()
        {
            lock (_lock)
            {
                return _selectedPrinter;
            }
        }

        public void SelectPrinter(IResultsPrinter printer)
        {
            lock (_lock)
            {
                _selectedPrinter = printer;
                // The do-nothing printer is saved as an empty name, which GetPrintersAsync treats
                // as no saved choice.
                if (printer is EmptyResultsPrinter)
                {
                    _settingsService.SavePrinter(string.Empty);
                }
                else
                {
                    _settingsService.SavePrinter(printer.PrinterName);
                } 
            }
        }

        /// <summary>
        /// Converts the reader's punches into the plugin format: each total time is p.Time in
        /// seconds and each split is the difference from the previous punch, starting from 0. For
        /// example, times 30, 75 and 120 give splits of 30, 45 and 45 seconds.
        /// </summary>
        private CardData GetCardData(EResults.CardDataManagement.Model.CardData cardData)
        {
            var previousTime = 0;
            return new CardData
            {
                Card = cardData.CardNo,
                CardReadTime = cardData.CardReadTime,
                Punches = cardData.Punches.Select(p =>
                {
                    var punch = new Punch();
                    punch.PunchCode = p.Code.ToString();
                    // previousTime is captured by the lambda and updated in order, so the splits
                    // are right only because ToList enumerates the punches once, in sequence,
                    // inside this method.
                    punch.PunchTime = TimeSpan.FromSeconds(p.Time - previousTime);
                    punch.TotalTime = TimeSpan.FromSeconds(p.Time);
                    previousTime = p.Time;
                    return punch;
                }).ToList()
            };
        }

        /// <summary>
        /// Null-object printer whose methods do nothing; its name is the localized "not in use"
        /// text shown in the printer list.
        /// </summary>
        private class EmptyResultsPrinter : IResultsPrinter
        { 
            public string PrinterName => Resources.NotInUse;

            public void PrintCardData(CardData data)
            {
            }

            public void PrintResults(EResultsLite.PluginInterfaces.Results results)
            {
            }

            public void PrintTestPrint()
            {
            }
        }
    }
}
