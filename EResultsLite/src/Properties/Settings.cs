/*
 * The user's preferences. Default is loaded at its first use from settings.json in a per-user
 * folder (LocalApplicationData/EResultsLite); a missing or unreadable file gives the defaults
 * below. Save writes every property back to that file. No WPF is needed at run time.
 */
using System;
using System.IO;
using System.Text.Json;

namespace EResultsLite.Properties
{
	public sealed class Settings
	{
		private static readonly string FilePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EResultsLite", "settings.json");

		public static Settings Default { get; } = Load();

		/// <summary>
		/// Must match one of the language codes offered in the menu.
		/// </summary>
		public string ApplicationLanguage { get; set; } = "en-US";
		public string ApplicationTheme { get; set; } = string.Empty;
		public bool AutoSendRastilippuResults { get; set; }
		public bool AutomaticTabSelection { get; set; } = true;
		public int AutosaverBackupRetryTimes { get; set; } = 3;
		public short CardReaderComPort { get; set; } = 1;
		/// <summary>
		/// The int value of CardReaderTypeUi; 1 is Emit250.
		/// </summary>
		public int CardReaderType { get; set; } = 1;
		public string CsvDelimiter { get; set; } = ";";
		public bool FirstNameFirst { get; set; } = true;
		public bool IncludeClubInformationInResults { get; set; } = true;
		public bool IncludeNoTimeInResults { get; set; } = true;
		public string MRU1 { get; set; } = string.Empty;
		public string MRU2 { get; set; } = string.Empty;
		public string MRU3 { get; set; } = string.Empty;
		public string MRU4 { get; set; } = string.Empty;
		/// <summary>
		/// The name of a SettingsService.PrintTrigger member.
		/// </summary>
		public string PrintTrigger { get; set; } = "Manual";
		public string PrinterName { get; set; } = string.Empty;
		/// <summary>
		/// Empty means the application's own folder.
		/// </summary>
		public string ResultsFolder { get; set; } = string.Empty;
		public bool SaveAutomaticallyToRegister { get; set; }
		public bool SaveLoanCardsToRegister { get; set; }
		public bool ShowRastilippuInfoTip { get; set; } = true;
		public string SuunnistajanPalveluServiceBaseUrl { get; set; } = "http://localhost:5080/";
		public int SuunnistajanPalveluUpdateIntervalInSeconds { get; set; } = 60;

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
		}

		private static Settings Load()
		{
			try
			{
				return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) ?? new Settings();
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
			{
				return new Settings();
			}
		}
	}
}
