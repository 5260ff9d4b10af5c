/*
 * A recently used competition file, listed in the menu for opening again with its command.
 */
using System.Windows.Input;

namespace EResultsLite.DTO
{
    public class RecentFile
    {
        public string FilePath { get; }

        public ICommand Command { get; set; }

        public RecentFile(string filePath)
        {
            FilePath = filePath;
        }
    }
}
