/*
 * Starts and stops the plugin inside the front host. The constructor builds the Serilog logger,
 * which writes to Sentry and to the host log. It then initializes the plugin context and the view
 * session, and runs the main module with a shared subscription stack. Any exception at startup
 * goes to the host log rather than being thrown. Dispose undoes this in reverse: it stops the main
 * module, pops and disposes each subscription, shuts down the view session, then flushes Serilog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Events;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Last-in-first-out, so Dispose releases subscriptions in the reverse of the order they
        /// were pushed.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();

            try
            {
                // Runs first so the Log.Warning below reaches the configured sinks. If any step
                // throws, the remaining steps are skipped and only the host log records the error.
                InitializeComponents();
                ViewSession.Initialize();
                SailPlay.Main.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Written at Warning so it passes the Sentry minimum event level and is sent as an
                // event, not just kept as a breadcrumb.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}", Consts.ProjectName,
                    Consts.ReleaseVersion, Consts.ReleaseType);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlay.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Consts.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = StackTraceMode.Enhanced;
                    // With the two levels below, Information and above are kept as breadcrumbs, up
                    // to 200, attached to later events. Only Warning and above are sent as Sentry
                    // events.
                    item.MaxBreadcrumbs = 200;
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    item.MinimumBreadcrumbLevel = LogEventLevel.Information;
                    item.MinimumEventLevel = LogEventLevel.Warning;

                    // Runs while the logger is being configured, so the terminal and restaurant
                    // values are read once and fixed as tags on every event.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions item)
        {
            // Any lookup may give null; the null-conditional access then stores a null tag value
            // instead of throwing.
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal?.Name);
            var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            item.DefaultTags.Add("TerminalsGroupId", terminalGroup?.Id.ToString());
            item.DefaultTags.Add("TerminalsGroupName", terminalGroup?.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant?.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            item.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            item.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }

        public void Dispose()
        {
            
            // An InvalidComObjectException is ignored silently. Other exceptions go to the host
            // log, so shutdown still continues.
            try
            {
                SailPlay.Main.Stop();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);    
            }

            // Each dispose is guarded on its own, so one failing subscription does not stop the
            // rest from being released.
            while (subscriptions.Any())
            {
                try
                {
                    subscriptions.Pop().Dispose();
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException)
                {
                    
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);    
                }
            }
            
            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushed after all other cleanup so messages logged during shutdown are still
            // delivered. The final message then goes straight to the host log.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
