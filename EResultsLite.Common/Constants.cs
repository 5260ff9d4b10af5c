/*
 * Marks of the plain text files that carry person lists in and out: columns are separated by a
 * semicolon and a line that starts with the comment mark is not data.
 */
namespace EResultsLite.Common
{
    public static class Constants
    {
        public const char DataTransferFileColumnDelimiter = ';';

        public const char DataTransferFileCommentMarker = '#';
    }
}
