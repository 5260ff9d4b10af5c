/*
 * Shows open, save and folder dialogs and passes the chosen path to a callback instead of
 * returning it.
 */
using System;
namespace EResultsLite.Services.Interfaces;
public interface IFileService
{
    void OpenFileDialog(string fileFilter, Action<string> filepathCallback);
    void SaveFileDialog(string fileFilter, Action<string> filepathCallback);
    void SelectFolderDialog(Action<string> callback);
}
