/*
 * Holds the compile-time constants the plugin reads at startup: its license module id, the
 * error-reporting and log endpoints, and the labels attached to every log event.
 */
namespace Plugin
{
    public static class Consts
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public const int PluginLicenseModuleId = 21016318;

        public const string SentryDsn = "https://public-key@sentry.example/15";

        public const string ElkUrl = "https://logs.example";

        /// <summary>
        /// Serves as the Sentry release, the startup message's version and a property on every
        /// Serilog event.
        /// </summary>
        public const string ReleaseVersion = "10.12.53";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";

        public const string PluginName = "Plugin.SailPlayPlugin";
    }
}
