// Stand-in for the logging callback interface that the card-reader device libraries take
// (EResults.UtilityClasses.ILogProvider); the program implements it.
using System;
using System.Reflection;

namespace EResults.UtilityClasses
{
    public interface ILogProvider
    {
        void FireLog(string description);

        void Log(MethodBase method, Exception ex);
    }
}
