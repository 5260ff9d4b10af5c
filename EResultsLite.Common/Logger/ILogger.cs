/*
 * Logging contract shared by the parts; the application implements it with NLog.
 */
using System;
using System.Reflection;

namespace EResultsLite.Common.Logger
{
    public interface ILogger
    {
        void Debug(string message);

        void Error(string message);

        void Error(MethodBase method, Exception ex);

        void Error(MethodBase method, string message);

        void Error(string message, Exception ex);

        void Error(MethodBase method, string message, Exception ex);

        void Info(string message);
    }
}
