/*
 * Prints race data on a label printer through a COM document that opens a label template and fills
 * its text object. PrintCardData and PrintResults each build a multi-line text with a
 * StringBuilder, add a timestamp footer and pass the text to DoPrint, while PrintTestPrint sends
 * fixed sample text the same way. Labels, the printer name and error messages switch between
 * Finnish and English by reading the current thread's UI culture at the moment they are needed.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Ax.bpac;
using EResultsLite.PluginInterfaces;

namespace EResultsLite.Plugins
{
    internal static class Extensions
    {
        /// <summary>
        /// Hours appear only when nonzero, padded to width two, while minutes and seconds are
        /// always two digits; for example 1 h 0 min 44 s gives " 1:00:44" and 12 min 52 s gives
        /// "12:52".
        /// </summary>
        public static string ToShortForm(this TimeSpan t)
        {
            string s = "";
            if (t.Hours > 0)
            {
                s = s + t.Hours.ToString().PadLeft(2) + ":";
            }
            s = s + $"{t.Minutes:00}" + ":";
            s = s + $"{t.Seconds:00}";
            return s;
        }

        /// <summary>
        /// The extra AppendLine leaves an empty line before a local-time stamp, and no newline
        /// follows the footer.
        /// </summary>
        public static StringBuilder AppendFooter(this StringBuilder printText)
        {
            var now = DateTime.Now;
            return printText.AppendLine().Append(now.ToString("dd.MM.yyyy HH:mm:ss") + " timing.example");
        }
    }

    /// <summary>
    /// Exporting under IResultsPrinter lets a MEF composition container discover this class as one
    /// of the available printers.
    /// </summary>
    [Export(typeof(IResultsPrinter))]
    public class BrotherReceiptPrinter : IResultsPrinter
    {
        private const string TemplateFilename = "brother62mm.lbx";

        /// <summary>
        /// Computed on every read, so the name follows the UI culture of the reading thread.
        /// </summary>
        public string PrinterName
        {
            get { return GetPrinterName(); }
        }

        private static string GetPrinterName()
        {
            if (IsFinnish())
            {
                return $"Brother-kuittitulostin 62mm (QL-sarja)";
            }
            return "Brother receipt printer 62mm (QL-series)";
        }

        private static string TemplatePath
        {
            get
            {
                // The template folder is a "templates" subfolder beside this assembly's file, so
                // the template must be deployed there.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\templates";
            }
        }

        public void PrintCardData(CardData data)
        {
            try
            {
                var printText = new StringBuilder();
                printText.AppendLine($"{GetCardText()}: {data.Card}")
                         .AppendLine();
                for (int i = 1; i < data.Punches.Count - 1; i++)
                {
                    var punch = data.Punches[i];
                    var line = i.ToString().PadLeft(2) + ". " +
                               punch.PunchCode.PadLeft(3) + " - " +
                               punch.PunchTime.ToShortForm() + "/" +
                               punch.TotalTime.ToShortForm();
                    printText.AppendLine(line);
                }
                DoPrint(printText.AppendFooter().ToString());
            }
            catch (Exception ex)
            {
                if (IsFinnish())
                {
                    throw new Exception("Odottamaton virhe tulostettaessa: " + ex.Message);
                }
                throw new Exception("Unexpected error while printing: " + ex.Message);
            }
        }

        private static bool IsFinnish()
        {
            // Only the exact culture name "fi-FI" selects Finnish; any other culture, including
            // neutral "fi", gets English.
            return Thread.CurrentThread.CurrentUICulture.Name.Equals("fi-FI");
        }

        public void PrintResults(Results results)
        {
            try
            {
                var printText = new StringBuilder();
                // Header lines hold card and time, name, club, then course with position out of
                // the finished count.
                printText.AppendLine($"{results.Card}, {results.ResultTime}")
                         .AppendLine(results.Name)
                         .AppendLine(results.Club)
                         .AppendLine($"{results.Course}, {GetPositionText()}: {results.Position}/{results.FinishedCount}")
                         .AppendLine();
                // As with punches, the first and last split entries are left out.
                for (int i = 1; i < results.SplitTimes.Count - 1; i++)
                {
                    var split = results.SplitTimes[i];
                    var line = i.ToString().PadLeft(2) + ". " +
                               split.Punch.PadLeft(3) + " - " +
                               split.SplitTime.ToShortForm() + "/" +
                               split.TotalTime.ToShortForm();
                    printText.AppendLine(line);
                }
                DoPrint(printText.AppendFooter().ToString());
            }
            catch (Exception ex)
            {
                if (IsFinnish())
                {
                    throw new Exception("Odottamaton virhe tulostettaessa: " + ex.Message);
                }
                throw new Exception("Unexpected error while printing: " + ex.Message);
            }
        }

        /// <summary>
        /// The sample lines are literal text, so they do not go through ToShortForm formatting.
        /// </summary>
        public void PrintTestPrint()
        {
            var printText = new StringBuilder()
                           .AppendLine("409722, 01:01:26")
                           .AppendLine("Tauno Testaaja")
                           .AppendLine("ViPa")
                           .AppendLine()
                           .AppendLine(" 1.  94 - 12:52/12:52")
                           .AppendLine(" 2.  95 - 23:35/36:27")
                           .AppendLine(" 3.  96 - 00:16/36:43")
                           .AppendLine(" 4.  97 - 24:01/1:00:44")
                           .AppendLine(" 5. 100 - 00:42/1:01:26")
                           .AppendFooter();
            DoPrint(printText.ToString());
        }

        private static void DoPrint(string printText)
        {
            Document doc = null;
            try
            {
                // Creates the COM object registered under this class id and casts it to the
                // interop Document type; this fails if the component is not registered.
                var documentType = Marshal.GetTypeFromCLSID(new Guid("B940C105-7F01-46FE-BF41-E040B9BDA83D"));
                doc = (Document)Activator.CreateInstance(documentType);
                var templatePath = Path.Combine(TemplatePath, TemplateFilename);
                if (doc.Open(templatePath))
                {
                    // The template must contain an object named "textarea", which receives the
                    // whole text.
                    var textObject = doc.GetObject("textarea");
                    textObject.Text = printText;
                    // StartPrint, PrintOut and EndPrint must run in this order; one copy is
                    // printed with default options.
                    doc.StartPrint("", PrintOptionConstants.bpoDefault);
                    doc.PrintOut(1, PrintOptionConstants.bpoDefault);
                    doc.EndPrint();
                }
                else
                {
                    if (IsFinnish())
                    {
                        // ErrorCode from the document is included so the cause of the failed Open
                        // is visible.
                        throw new Exception($"Tulostimeen ei saatu yhteyttä, virhe: {doc.ErrorCode}");
                    }
                    throw new Exception($"Could not connect printer, error: {doc.ErrorCode}");
                }
            }
            catch (Exception ex)
            {
                if (IsFinnish())
                {
                    throw new Exception("Odottamaton virhe tulostettaessa: " + ex.Message);
                }
                throw new Exception("Unexpected error while printing: " + ex.Message);
            }
            finally
            {
                // Close runs whenever the document was created, whether printing succeeded or
                // threw.
                doc?.Close();
            }
        }

        private static string GetCardText()
        {
            if (IsFinnish())
            {
                return "Kortti";
            }
            return "Card";
        }

        private static string GetPositionText()
        {
            if (IsFinnish())
            {
                return "sija";
            }
            return "position";
        }
    }
}

namespace Ax.bpac
{
    /// <summary>
    /// Marks this as an embedded interop type identified by the given type library id and name.
    /// </summary>
    [TypeIdentifier("90359D74-B7D9-467F-B938-3883F4CAB582", "Ax.bpac.PrintOptionConstants")]
    public enum PrintOptionConstants
    {
        /// <summary>
        /// Apart from the zero default, every value is a single power of two, and several names
        /// share one value; only bpoDefault is used in this program.
        /// </summary>
        bpoDefault = 0,
        bpoAutoCut = 1,
        bpoCutPause = 2,
        bpoCutMark = 2,
        bpoMirroring = 4,
        bpoColor = 8,
        bpoStamp = 128,
        bpoHalfCut = 512,
        bpoChainPrint = 1024,
        bpoTailCut = 2048,
        bpoQuality = 65536,
        bpoSpecialTape = 524288,
        bpoHighSpeed = 16777216,
        bpoHighResolution = 33554432,
        bpoCutAtEnd = 67108864,
        bpoMono = 268435456,
        bpoNoCut = 268435456,
        bpoIdLabel = 268435456,
        bpoRfid = 536870912,
        bpoContinue = 1073741824,
    }
}
