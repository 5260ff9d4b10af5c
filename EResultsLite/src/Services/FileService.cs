/*
 * Turns file and folder dialog requests into Prism events; whatever handles an event shows the
 * dialog and calls the callback with the chosen path, so these methods return nothing themselves
 * and never touch the UI.
 */
using System;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Prism.Events;

namespace EResultsLite.Services
{
    public class FileService : IFileService
    {
        private readonly IEventAggregator _eventAggregator;

        public FileService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void OpenFileDialog(string fileFilter, Action<string> filepathCallback)
        {
            _eventAggregator.GetEvent<OpenFilePathRequestEvent>().Publish(new FileRequestObject
            {
                FileFilter = fileFilter,
                Callback = filepathCallback
            });
        }

        public void SaveFileDialog(string fileFilter, Action<string> filepathCallback)
        {
            _eventAggregator.GetEvent<SaveFilePathRequestEvent>().Publish(new FileRequestObject
            {
                FileFilter = fileFilter,
                Callback = filepathCallback
            });
        }

        public void SelectFolderDialog(Action<string> callback)
        {
            // The folder request publishes the callback alone, with no filter.
            _eventAggregator.GetEvent<FolderSelectRequestEvent>().Publish(callback);
        }
    }
}
