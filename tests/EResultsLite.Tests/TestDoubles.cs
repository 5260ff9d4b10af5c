using System;
using System.Collections.Generic;
using System.Reflection;
using EResultsLite.Common;
using EResultsLite.Common.Logger;

// The tests share the program's settings file and the user's settings, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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
        public List<string> Warnings { get; } = new List<string>();
        public void Critical(string message) => Errors.Add(message);
        public void Error(string message) => Errors.Add(message);
        public void Info(string message) => Infos.Add(message);
        public void Warning(string message) => Warnings.Add(message);
    }
}
