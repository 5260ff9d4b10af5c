/*
 * Reads and writes user preferences held in the application's settings store, and persists the
 * store after each change. Most members are plain getters and setters. The print trigger is stored
 * as its enum name and read back with a fallback. A marker file beside the assembly can override
 * the language once. Changing the result auto-send option notifies subscribers through the Prism
 * event aggregator.
 */
using System;
using System.Collections.Generic;
using EResultsLite.Common;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using System.Reflection;
using System.IO;

namespace EResultsLite.Services
{
	public class SettingsService : ISettingsService, IReadonlySettingsService
	{
		/// <summary>
		/// Stored in settings as the member name that ToString produces.
		/// </summary>
		public enum PrintTrigger
		{
			AfterResults,
			AtPunch,
			Manual,
		}

		private readonly IEventAggregator _eventAggregator;

		public SettingsService(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
		}

		public IEnumerable<string> GetThemes()
		{
			yield return string.Empty;
		}

		public string GetCurrentTheme()
		{
			return Properties.Settings.Default.ApplicationTheme;
		}

		public void SaveCurrentTheme(string themeName)
		{
			Properties.Settings.Default.ApplicationTheme = themeName;
			Properties.Settings.Default.Save();
		}

		public string GetApplicationLanguage()
		{
			// A language found by ReadInitLanguage is saved before the stored value is returned,
			// so the override applies on this call and stays for later ones.
			var language = ReadInitLanguage();
			if (!string.IsNullOrWhiteSpace(language))
			{
				SetApplicationLanguage(language);
			}

			return Properties.Settings.Default.ApplicationLanguage;
		}

		public void SetApplicationLanguage(string language)
		{
			Properties.Settings.Default.ApplicationLanguage = language;
			Properties.Settings.Default.Save();
		}


		public void SetPrintTrigger(PrintTrigger trigger)
		{
			// Skips the save when the value read back already matches. Because unparseable text
			// reads as AfterResults, choosing AfterResults in that case saves nothing and leaves
			// the stored text as it is.
			if (trigger == GetPrintTrigger())
			{
				return;
			}

			Properties.Settings.Default.PrintTrigger = trigger.ToString();
			Properties.Settings.Default.Save();
		}

		public PrintTrigger GetPrintTrigger()
		{
			var trigger = Properties.Settings.Default.PrintTrigger;

			// Stored text that does not parse as a member falls back to AfterResults.
			if (Enum.TryParse(trigger, out PrintTrigger triggerValue))
			{
				return triggerValue;
			}

			return PrintTrigger.AfterResults;
		}

		public void SavePrinter(string printerName)
		{
			Properties.Settings.Default.PrinterName = printerName;
			Properties.Settings.Default.Save();
		}

		public string GetPrinterName()
		{
			return Properties.Settings.Default.PrinterName;
		}

		public bool GetAutomaticTabSelection()
		{
			return Properties.Settings.Default.AutomaticTabSelection;
		}

		public void SaveAutomaticTabSelection(bool use)
		{
			Properties.Settings.Default.AutomaticTabSelection = use;
			Properties.Settings.Default.Save();
		}

		public int GetSuunnistajanPalveluUpdateInterval()
		{
			return Properties.Settings.Default.SuunnistajanPalveluUpdateIntervalInSeconds;
		}

		public string GetSuunnistajanPalveluBaseUrl()
		{
			return Properties.Settings.Default.SuunnistajanPalveluServiceBaseUrl;
		}

		public bool AutoSendRastilippuResults()
		{
			return Properties.Settings.Default.AutoSendRastilippuResults;
		}

		public void SaveAutoSendRastilippuResults(bool send)
		{
			Properties.Settings.Default.AutoSendRastilippuResults = send;
			Properties.Settings.Default.Save();
			// Publishes the name of the read-only interface member so subscribers can tell which
			// setting changed. The value is saved first, so handlers that read the setting see the
			// new value.
			_eventAggregator.GetEvent<SettingChangedEvent>().Publish(nameof(EResultsLite.Common.IReadonlySettingsService.AutoSendRastilippuResults));
		}

		/// <summary>
		/// Checks for fi-FI, en-US and then fr-FR .ini files in the assembly's directory. The first
		/// one found is deleted and its culture name returned, so each marker is used once. If
		/// several exist, only the first is removed and the rest are picked up on later calls.
		/// Returns an empty string when none exists.
		/// </summary>
		private string ReadInitLanguage()
		{
			var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var currentLocation = $"{directory}\\fi-FI.ini";
			if (File.Exists(currentLocation))
			{
				File.Delete(currentLocation);
				return "fi-FI";
			}
			currentLocation = $"{directory}\\en-US.ini";
			if (File.Exists(currentLocation))
			{
				File.Delete(currentLocation);
				return "en-US";
			}
			currentLocation = $"{directory}\\fr-FR.ini";
			if (File.Exists(currentLocation))
			{
				File.Delete(currentLocation);
				return "fr-FR";
			}

			return string.Empty;
		}


		public void SaveAutomaticallyToRegister(bool saveAutomaticallyToRegister)
		{
			Properties.Settings.Default.SaveAutomaticallyToRegister = saveAutomaticallyToRegister;
			Properties.Settings.Default.Save();
		}

		public bool GetSaveAutomaticallyToRegister()
		{
			return Properties.Settings.Default.SaveAutomaticallyToRegister;
		}

		public void SaveLoanCardsToRegister(bool saveLoanCardsToRegister)
		{
			Properties.Settings.Default.SaveLoanCardsToRegister = saveLoanCardsToRegister;
			Properties.Settings.Default.Save();
		}

		public bool GetSaveLoanCardsToRegister()
		{
			return Properties.Settings.Default.SaveLoanCardsToRegister;
		}
	}
}
