// Stand-in for the SportIdent card-reader device library (SPORTidentReader), which is not to be
// had: it keeps the settings the program gives it, but opens no device, so Start always reports
// failure and no card is ever read.
using System;
using System.Windows.Forms;
using EResults.UtilityClasses;

namespace SPORTidentReader
{
    /// <summary>The Windows Forms control that the reader is hosted on in the main window.</summary>
    public class WpfIntegrationFormControl : UserControl
    {
    }

    /// <summary>One read card.</summary>
    public class SPORTidentData
    {
        private readonly string _emitBlock;
        private readonly string _text;

        internal SPORTidentData(string emitBlock, string text)
        {
            _emitBlock = emitBlock;
            _text = text;
        }

        /// <summary>The card as an Emit 250 style record, as the card parsers take it.</summary>
        public string getDataAsEmitBlock()
        {
            return _emitBlock;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class Handler
    {
        private readonly ILogProvider _logProvider;
        private int _comPort;

        public Handler(Control parent, Action<string, string> readErrorListener, Action<SPORTidentData> cardReadListener,
            string cardLogFilePath, string baudRate, int timingAccuracy, ILogProvider logProvider)
        {
            _logProvider = logProvider;
        }

        public void SetComport(int comPort)
        {
            _comPort = comPort;
        }

        /// <summary>
        /// Returns whether the reader started. Without the device library there is no reader to
        /// open on any port, so this logs why and returns false, as a reader that is not there does.
        /// </summary>
        public bool Start()
        {
            _logProvider?.FireLog(_comPort <= 0
                ? "SPORTident Handler: no COM port selected"
                : "SPORTident Handler: no card reader device available on COM" + _comPort);
            return false;
        }

        /// <summary>Nothing was opened, so there is nothing to close.</summary>
        public void Stop()
        {
        }
    }
}
