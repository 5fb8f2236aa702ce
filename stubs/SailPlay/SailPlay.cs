// Stand-in for the SailPlay loyalty part, which the plug-in only starts and stops: each call logs one line.
using System;
using System.Collections.Generic;
using Serilog;

namespace SailPlay
{
    public static class PluginContext
    {
        public static void Initialize() => Log.Information("SailPlay context initialized");
    }

    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType,
            string releaseVersion)
        {
            Log.Information("SailPlay running: {Project}, version {Version}, env {Environment}", projectName,
                releaseVersion, releaseType);
            subscriptions.Push(new Subscription());
        }

        public static void Stop() => Log.Information("SailPlay stopped");

        private sealed class Subscription : IDisposable
        {
            public void Dispose() => Log.Information("SailPlay subscription released");
        }
    }
}
