using System;
using System.Collections.Generic;
using System.Reflection;
using EResultsLite.Common;
using EResultsLite.Common.Logger;

namespace EResultsLite.Tests
{
    internal class NullLogger : ILogger
    {
        public void Debug(string message) { }
        public void Error(string message) { }
        public void Error(MethodBase method, Exception ex) { }
        public void Error(MethodBase method, string message) { }
        public void Error(string message, Exception ex) { }
        public void Error(MethodBase method, string message, Exception ex) { }
        public void Info(string message) { }
    }

    internal class NullNotifier : INotifierService
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Infos { get; } = new List<string>();
        public void Critical(string message) => Errors.Add(message);
        public void Error(string message) => Errors.Add(message);
        public void Info(string message) => Infos.Add(message);
        public void Warning(string message) { }
    }
}
