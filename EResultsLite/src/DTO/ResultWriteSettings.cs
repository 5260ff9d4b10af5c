/*
 * What to write when results are created: the kind of results, the file type, where and under
 * which names they go, and the options the menu offers. Each change is published through
 * ObserveChanges so that the chosen options are saved.
 */
using EResultsLite.Helpers;
using System.Collections.Generic;

namespace EResultsLite.DTO
{
    /// <summary>
    /// A plain holder of result-writing options: each property keeps its value in a private field,
    /// and its setter hands every new value to the base class's SetProperty. Changes from the menu
    /// bindings and from code therefore take the same path. Nothing here checks the values or ties
    /// them together: CsvDelimiter is kept even when File is not Csv, and SelectedEncoding is never
    /// checked against the Encoding list.
    /// </summary>
    public class ResultWriteSettings : BindableModel<ResultWriteSettings>
    {
        /// <summary>
        /// Only Final and Split have their own file name and header properties in this class.
        /// </summary>
        public enum ResultType { Split, Final, Press }

        /// <summary>
        /// Csv is the only file type with a setting of its own here, CsvDelimiter.
        /// </summary>
        public enum FileType { Text, Html, Csv }

        private ResultType _type;
        private FileType _file;
        private string _csvDelimiter;
        private string _finalResultsFileName;
        private string _finalResultsHeader;
        private string _splitResultsFileName;
        private string _splitResultsHeader;
        private string _filePath;
        /// <summary>
        /// Holds the offered encoding names; the chosen one is kept separately as a string in
        /// _selectedEncoding.
        /// </summary>
        private List<string> _encoding;
        private string _selectedEncoding;
        private bool _includeClubInformation;
        private bool _includeNoTime;
        private bool _firstNameFirst;

        public ResultType Type { get => _type; set => SetProperty(ref _type, value); }
        public FileType File { get => _file; set => SetProperty(ref _file, value); }
        public string CsvDelimiter { get => _csvDelimiter; set => SetProperty(ref _csvDelimiter, value); }
        public string FinalResultsFileName { get => _finalResultsFileName; set => SetProperty(ref _finalResultsFileName, value); }
        public string FinalResultsHeader { get => _finalResultsHeader; set => SetProperty(ref _finalResultsHeader, value); }
        public string SplitResultsFileName { get => _splitResultsFileName; set => SetProperty(ref _splitResultsFileName, value); }
        public string SplitResultsHeader { get => _splitResultsHeader; set => SetProperty(ref _splitResultsHeader, value); }
        public string FilePath { get => _filePath; set => SetProperty(ref _filePath, value); }
        /// <summary>
        /// Only assigning a new list goes through SetProperty; adding to or removing from the same
        /// list object does not.
        /// </summary>
        public List<string> Encoding { get => _encoding; set => SetProperty(ref _encoding, value); }
        public string SelectedEncoding { get => _selectedEncoding; set => SetProperty(ref _selectedEncoding, value); }
        public bool IncludeClubInformation { get => _includeClubInformation; set => SetProperty(ref _includeClubInformation, value); }
        public bool IncludeNoTime { get => _includeNoTime; set => SetProperty(ref _includeNoTime, value); }
        public bool FirstNameFirst { get => _firstNameFirst; set => SetProperty(ref _firstNameFirst, value); }
    }
}
