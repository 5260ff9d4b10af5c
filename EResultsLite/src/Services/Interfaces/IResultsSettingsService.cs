/*
 * Reads the result write settings and changes single fields: results folder, CSV delimiter, club
 * information, no-time entries and name order.
 */
using EResultsLite.DTO;
using EResultsLite.PluginInterfaces;
namespace EResultsLite.Services.Interfaces;
public interface IResultsSettingsService
{
    ResultWriteSettings GetSettings();
    void SetResultsFolder(string folderPath);
    void SetCsvDelimiter(string delimiter);
    void SetIncludeClubInformation(bool includeClubInformation);
    void SetIncludeNoTime(bool includeNoTime);
    void SetFirstNameFirst(bool firstNameFirst);
}
