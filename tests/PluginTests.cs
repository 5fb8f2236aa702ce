using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FrontHost;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;

namespace Tests
{
    // One class: these tests share the static PluginContext, Serilog's Log.Logger and Console.Out.
    public class PluginTests
    {
        /// <summary>
        /// Console.Out is swapped before TillLog is set, because TillLog writes through
        /// Console.WriteLine; Front() with no arguments leaves the terminal, group and restaurant
        /// null.
        /// </summary>
        private static StringWriter Front(params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            PluginContext.Log = new TillLog();
            PluginContext.Operations = new Operations(args);
            return output;
        }

        // The till log's lines, without the indented stack traces that follow an exception.
        private static string[] Lines(StringWriter output) => output.ToString()
            .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
            .Where(line => !line.StartsWith(" ")).ToArray();

        /// <summary>
        /// Disposing it throws, so stop meets a failing release; the expected lines show that the
        /// error is logged and the later stop steps still run.
        /// </summary>
        private sealed class FailingSubscription : IDisposable
        {
            public void Dispose() => throw new InvalidOperationException("release failed");
        }

        [Fact]
        public void IikoSinkSendsEachLevelToTheTillLog()
        {
            var output = Front();
            var error = new InvalidOperationException("boom");
            using (var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.IikoSink().CreateLogger())
            {
                logger.Verbose("verbose");
                logger.Debug("debug");
                logger.Information("information {Number}", 1);
                logger.Warning("warning");
                logger.Error(error, "error");
                logger.Error("error without exception");
                logger.Fatal(error, "fatal");
            }

            // Only Information maps to INFO and only Error maps to ERROR; Verbose, Debug, Warning
            // and even Fatal come out as WARN, and a never-thrown exception appends only its type
            // and message.
            Assert.Equal(new[]
            {
                "WARN verbose", "WARN debug", "INFO information 1", "WARN warning",
                "ERROR error System.InvalidOperationException: boom", "ERROR error without exception", "WARN fatal"
            }, Lines(output));
        }

        [Fact]
        public void StartAndStopRunInOrder()
        {
            var output = Front("Till 1", "Hall", "Cafe", "D1", "Company");
            var plugin = new EntryPoint();
            // Reaches the private subscriptions field by reflection, so this test depends on that
            // field's name and its Stack<IDisposable> type.
            var subscriptions = (Stack<IDisposable>)typeof(EntryPoint)
                .GetField("subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            subscriptions.Push(new FailingSubscription());
            plugin.Dispose();

            // Stop runs SailPlay's Stop first, then pops the stack, so the failing subscription,
            // pushed last, is released before SailPlay's; string values appear in quotes because
            // Serilog renders them that way.
            Assert.Equal(new[]
            {
                "INFO SailPlay context initialized",
                "INFO View session opened",
                "INFO SailPlay running: \"iiko-sailplay\", version \"10.12.53\", env \"dev\"",
                "WARN Start project:\"iiko-sailplay\", version:\"10.12.53\", env:\"dev\"",
                "INFO SailPlay stopped",
                "ERROR release failed System.InvalidOperationException: release failed",
                "INFO SailPlay subscription released",
                "INFO View session shut",
                "INFO Plugin stopped."
            }, Lines(output));
        }

        [Fact]
        public void FailingStartIsLoggedAndStopStillRuns()
        {
            var output = Front();
            // With no operation service the start fails before it logs anything else, yet Dispose
            // still logs its final line.
            PluginContext.Operations = null;
            var plugin = new EntryPoint();
            plugin.Dispose();

            var lines = Lines(output);
            Assert.StartsWith("ERROR ", lines.First());
            Assert.Equal("INFO Plugin stopped.", lines.Last());
        }

        [Fact]
        public void WarningBecomesSentryEventWithTagsBreadcrumbsAndProperties()
        {
            Front("Till 1", "Hall");
            var events = new List<SentryEvent>();
            using (new EntryPoint())
            {
                // The processor records each event and returns null, which makes the Sentry SDK
                // drop the event; it is added inside the using block, after EntryPoint has started
                // Sentry.
                SentrySdk.ConfigureScope(scope => scope.AddEventProcessor(sentryEvent =>
                {
                    events.Add(sentryEvent);
                    return null;
                }));
                // The information line becomes only a breadcrumb and the warning becomes the
                // single event, so the minimum event level lies above Information and at or below
                // Warning.
                Log.Information("Order {Number} opened", 7);
                Log.Warning("Order {Number} failed", 7);
            }

            var captured = Assert.Single(events);
            Assert.Equal("Order 7 failed", captured.Message.Message);
            Assert.Equal(SentryLevel.Warning, captured.Level);
            Assert.Equal("dev", captured.Environment);
            Assert.Equal("10.12.53", captured.Release);
            Assert.Equal("Till 1", captured.Tags["TerminalName"]);
            Assert.Equal("Hall", captured.Tags["TerminalsGroupName"]);
            // The RestaurantName tag is present with a null value, because Front got only two
            // arguments and the host restaurant is null.
            Assert.Null(captured.Tags["RestaurantName"]);
            Assert.Contains(captured.Breadcrumbs, crumb => crumb.Message == "Order 7 opened" && crumb.Level == BreadcrumbLevel.Info);
            Assert.Equal("iiko-sailplay", captured.Extra["ProjectName"]);
        }

        [Fact]
        public void FrontRefusesThePluginWithoutLicence()
        {
            var output = Front();
            // Main returns 1 because IsLicensed refuses every module; the number in the message
            // comes from EntryPoint's licence attribute.
            Assert.Equal(1, Program.Main(new[] { "Till 1", "Hall" }));
            Assert.Equal(new[] { "ERROR No licence for module 21016318: the plug-in is not loaded." }, Lines(output));
        }
    }
}
