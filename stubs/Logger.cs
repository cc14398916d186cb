// Stand-in for the maker's Logger library, which cannot be had here: only the member PluginUtil calls.
using System;

namespace Logger
{
    public static class Log
    {
        public static void LogDebug(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
