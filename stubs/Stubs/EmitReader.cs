// Stand-in for the Emit card-reader device library (EResults.EmitReader), which is not to be had:
// it keeps the reader settings the program gives it, but opens no device, so Start always reports
// failure and no card is ever read.
using System;
using EResults.UtilityClasses;
using EResults.UtilityClasses.Interfaces;

namespace EResults.EmitReader
{
    public class ReadErrorEventArgs : EventArgs
    {
    }

    public class EmitControl
    {
        public enum BadgeTypes
        {
            Start,
            Finish
        }

        public enum ReadModes
        {
            LaunchStation
        }

        public class CardEventArgs : EventArgs
        {
            /// <summary>The third argument is not kept: the program passes null.</summary>
            public CardEventArgs(string badgeData, string cardOriginalContent, object unused)
            {
                BadgeData = badgeData;
                CardOriginalContent = cardOriginalContent;
            }

            /// <summary>The card record as the card parsers take it.</summary>
            public string BadgeData { get; }

            /// <summary>The card as the reader sent it.</summary>
            public string CardOriginalContent { get; }
        }

        public ILogProvider LogProvider { get; set; }

        public int TimingAccuracy { get; set; }

        public ReadModes Mode { get; set; }

        public string CardLogFilePath { get; set; }

        public string CardLogFileBackupPath { get; set; }

        public EventHandler<CardEventArgs> CardReadEventListener { get; set; }

        public EventHandler<ReadErrorEventArgs> CardReadErrorEventListener { get; set; }

        public BadgeTypes BadgeType { get; set; }

        public short PortNumber { get; set; }

        /// <summary>
        /// Returns whether the reader started. Without the device library there is no reader to
        /// open on any port, so this logs why and returns false, as a reader that is not there does.
        /// </summary>
        public bool Start(IProvideCalculation calculations)
        {
            LogProvider?.FireLog(PortNumber <= 0
                ? "EmitControl: no COM port selected"
                : "EmitControl: no card reader device available on COM" + PortNumber);
            return false;
        }

        /// <summary>Nothing was opened, so there is nothing to close.</summary>
        public void Stop()
        {
        }
    }
}
