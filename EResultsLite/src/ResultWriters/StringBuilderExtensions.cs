/*
 * Appends a column to result text only when the option that shows it is on.
 */
using System.Text;

namespace EResultsLite.ResultWriters
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendIf(this StringBuilder builder, bool condition, string text)
        {
            return condition ? builder.Append(text) : builder;
        }
    }
}
