// Replacement for Sentry.Serilog (not served here): a Serilog sink that hands events on to the Sentry package.
using System;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        /// <summary>
        /// Neither level has an initializer here, so an unset one stays Verbose and lets every
        /// event through, unlike Sentry.Serilog, whose defaults are Information for breadcrumbs and
        /// Error for events.
        /// </summary>
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    internal sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions _options;
        private readonly IDisposable _sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            _sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= _options.MinimumEventLevel)
            {
                var sentryEvent = new SentryEvent(logEvent.Exception)
                {
                    Message = message,
                    Level = Map<SentryLevel>(logEvent.Level)
                };
                foreach (var property in logEvent.Properties)
                {
                    sentryEvent.SetExtra(property.Key,
                        (property.Value as ScalarValue)?.Value ?? property.Value.ToString());
                }

                SentrySdk.CaptureEvent(sentryEvent);
            }

            if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: Map<BreadcrumbLevel>(logEvent.Level));
            }
        }

        // Sentry's two level enums are numbered differently, so each level is matched by name.
        private static T Map<T>(LogEventLevel level)
        {
            var name = level == LogEventLevel.Verbose ? "Debug"
                : level == LogEventLevel.Information ? "Info" : level.ToString();
            return (T)Enum.Parse(typeof(T), name);
        }

        public void Dispose() => _sdk.Dispose();
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration,
            Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }
}
