/*
 * Lists recent files and records a file path when one is created or opened.
 */
using EResultsLite.DTO;
using System.Collections.Generic;
namespace EResultsLite.Services.Interfaces;
public interface IRecentFileService
{
    IEnumerable<RecentFile> GetFiles();
    void NewFile(string filePath);
    void FileOpened(string filePath);
}
