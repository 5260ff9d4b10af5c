/*
 * Holds the HTML pieces the writers use: span markup for striped rows and for the first three
 * positions, and two page templates with [%…%] placeholders that the writers replace. The
 * templates start as built-in text. ReadTemplatesAsync can replace them with files found next to
 * the executing assembly, so it must finish before pages are built if the file versions are to be
 * used.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using EResultsLite.Common.Logger;

namespace EResultsLite.ResultWriters
{
    public static class HtmlTemplates
    {
        public const string EvenRowSpanStart = "<span style=\"background:#f4f4f4;\">";
        public const string OddRowSpanStart = "<span style=\"background:#ffffff;\">";
        public const string RowSpanEnd = "</span>";
        public const string FirstPositionSpanStart = "<span style=\"color:#ef0000\">";
        public const string SecondPositionSpanStart = "<span style=\"color:#0b00ef\">";
        public const string ThirdPositionSpanStart = "<span style=\"color:#5149f1\">";
        public const string PositionSpanEnd = "</span>";

        /// <summary>
        /// Not readonly, because ReadTemplatesAsync overwrites it.
        /// </summary>
        public static string ResultPageTemplate = @"<!DOCTYPE HTML PUBLIC "" -//W3C//DTD HTML 4.0 Transitional//EN"">
<HTML>
<HEAD>
<META http-equiv=""Content-Type"" content=""text/html; charset=[%charset%]"">
<META http-equiv=""Pragma"" content=""no-cache"">
<META http-equiv=""Expires"" content=""0"">
<META name=""Generator"" content=""[%generator%]"">
<META name=""Created"" content=""[%created%]"">
<TITLE></TITLE>
</HEAD>
<BODY>
<BLOCKQUOTE>
<H2>[%header%]</H2>
<HR>
<BR>
[%content%]
</BLOCKQUOTE>
</BODY>
</HTML>
";

        /// <summary>
        /// Differs from ResultPageTemplate only by the CSS rule that adds a line break after each
        /// span directly inside PRE, which the split writer uses for its row spans.
        /// </summary>
        public static string SplitResultPageTemplate = @"<!DOCTYPE HTML PUBLIC "" -//W3C//DTD HTML 4.0 Transitional//EN"">
<HTML>
<HEAD>
<META http-equiv=""Content-Type"" content=""text/html; charset=[%charset%]"">
<META http-equiv=""Pragma"" content=""no-cache"">
<META http-equiv=""Expires"" content=""0"">
<META name=""Generator"" content=""[%generator%]"">
<META name=""Created"" content=""[%created%]"">
<TITLE></TITLE>
<style type=""text/css"">pre > span:after {content: '\A';}</style>
</HEAD>
<BODY>
<BLOCKQUOTE>
<H2>[%header%]</H2>
<HR>
<BR>
[%content%]
</BLOCKQUOTE>
</BODY>
</HTML>
";
        public static async Task ReadTemplatesAsync(ILogger logger)
        {
            try
            {
                await Task.Run(() =>
                {
                    var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // Each pair of double quotes in the file is collapsed to one. If this read
                    // fails, the built-in template stays. If the second read fails after the first
                    // succeeded, only the final-results template has been replaced.
                    ResultPageTemplate = File.ReadAllText(exePath + @"\final_results_template.html").Replace("\"\"", "\"");
                    SplitResultPageTemplate = File.ReadAllText(exePath + @"\split_results_template.html").Replace("\"\"", "\"");
                });
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so callers carry on with whichever templates
                // are in place.
                logger.Error(MethodBase.GetCurrentMethod(), e);
            }

        }
    }
}
