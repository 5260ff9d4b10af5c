/*
 * Builds result-writing settings from persisted user settings and localized resources, and saves
 * each user choice back as soon as it is set. Both file names are a resource prefix followed by
 * the current date as year, two-digit month and two-digit day, taken from a single DateTime.Now
 * read so the final and split names always carry the same date. The output folder falls back to
 * the application base directory when none is stored.
 */
using System;
using System.Collections.Generic;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services.Results
{
    public class ResultsSettingsService : IResultsSettingsService
    {
        public ResultWriteSettings GetSettings()
        {
            var now = DateTime.Now;
            var settings = new ResultWriteSettings();
            settings.CsvDelimiter = Properties.Settings.Default.CsvDelimiter;
            // The {2:00} and {3:00} formats pad month 3 and day 5 to 03 and 05, so the date part
            // is always eight digits and names sort by date.
            settings.FinalResultsFileName = string.Format("{0}{1}{2:00}{3:00}", Resources.ResultsFileNameLetter, now.Year, now.Month, now.Day);
            settings.FinalResultsHeader = Resources.Menu_ResultsHeaderTemplate;
            settings.SplitResultsFileName = string.Format("{0}{1}{2:00}{3:00}", Resources.SplitFileNameLetter, now.Year, now.Month, now.Day);
            settings.SplitResultsHeader = Resources.Menu_ResultsHeaderTemplate;
            settings.FilePath = GetResultsFolder();
            // UTF8 is the only encoding offered and the one selected.
            settings.Encoding = new List<string> { "UTF8" };
            settings.SelectedEncoding = "UTF8";
            settings.IncludeClubInformation = Properties.Settings.Default.IncludeClubInformationInResults;
            settings.IncludeNoTime = Properties.Settings.Default.IncludeNoTimeInResults;
            settings.FirstNameFirst = Properties.Settings.Default.FirstNameFirst;
            return settings;
        }

        public void SetResultsFolder(string folderPath)
        {
            // Each setter saves immediately, so a change persists even if nothing else is saved
            // before the app exits.
            Properties.Settings.Default.ResultsFolder = folderPath;
            Properties.Settings.Default.Save();
        }

        public void SetCsvDelimiter(string delimiter)
        {
            Properties.Settings.Default.CsvDelimiter = delimiter;
            Properties.Settings.Default.Save();
        }

        public void SetIncludeClubInformation(bool include)
        {
            Properties.Settings.Default.IncludeClubInformationInResults = include;
            Properties.Settings.Default.Save();
        }
        public void SetIncludeNoTime(bool include)
        {
            Properties.Settings.Default.IncludeNoTimeInResults = include;
            Properties.Settings.Default.Save();
        }
        public void SetFirstNameFirst(bool firstNameFirst)
        {
            Properties.Settings.Default.FirstNameFirst = firstNameFirst;
            Properties.Settings.Default.Save();
        }
        private static string GetResultsFolder()
        {
            var resultsFolderPath = Properties.Settings.Default.ResultsFolder;
            // Null or empty counts as unset; a whitespace-only value is returned as the folder.
            if (string.IsNullOrEmpty(resultsFolderPath))
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            return resultsFolderPath;
        }
    }
}
