/*
 * A recently used competition file, listed in the menu for opening again.
 */
namespace EResultsLite.DTO
{
    public class RecentFile
    {
        public string FilePath { get; }

        public RecentFile(string filePath)
        {
            FilePath = filePath;
        }
    }
}
