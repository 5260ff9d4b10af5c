/*
 * Implements the app's ILogger on NLog through one static logger shared by every instance.
 * Overloads taking a MethodBase put the method name first, and those taking an exception log only
 * its Message, e.g. "OnAddButtonPress : " followed by the exception message.
 */
using System.Reflection;
using EResultsLite.Common.Logger;
using NLog;
using ILogger = EResultsLite.Common.Logger.ILogger;

namespace EResultsLite.Services
{
    public class LoggingService: ILogger
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();

        public void Debug(string message)
        {
            logger.Debug(message);
        }

        public void Error(string message)
        {
            logger.Error(message);
        }

        public void Error(MethodBase method, System.Exception ex)
        {
            logger.Error(method.Name + " : " + ex.Message);
        }

        public void Error(MethodBase method, string message)
        {
            logger.Error(method.Name + " : " + message);
        }

        public void Error(string message, System.Exception ex)
        {
            logger.Error(message + " : " + ex.Message);
        }

        public void Error(MethodBase method, string message, System.Exception ex)
        {
            logger.Error(method.Name + " : " + message + " : " + ex.Message);
        }

        public void Info(string message)
        {
            logger.Info(message);
        }
    }
}
