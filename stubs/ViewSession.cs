// Stand-in for Awesome.Iiko.ViewSession, the session for the front's screens, which don't exist here.
using Serilog;

namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize() => Log.Information("View session opened");

        public static void Shutdown() => Log.Information("View session shut");
    }
}
