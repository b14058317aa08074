/*
 * Loads the plugin into the iiko front host and unloads it. The constructor builds a Serilog
 * logger that writes to an HTTP endpoint, Sentry and the host log, then starts the view session
 * and SailPlayPlugin.Plugin, handing it the subscriptions stack to fill. Dispose works in reverse:
 * it stops the plugin, disposes the subscriptions, shuts down the view session and flushes the
 * logger, logging each failure and continuing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using SailPlayPlugin;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.Http;
using Serilog.Sinks.Http.BatchFormatters;

using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Awesome.Iiko.ViewSession;

using Plugin.Extensions;

namespace Plugin
{
    /// <summary>
    /// The license module id repeats the literal in Consts.PluginLicenseModuleId; nothing links the
    /// two, so a change must be made in both places.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Стек подписок на события (изменение состояния плагина, заказа и т.д.), которые
        /// необходимо отменять при выгрузке плагина из системы.
        /// </summary>
        private readonly System.Collections.Generic.Stack<IDisposable> subscriptions;

        /// <summary>
        /// Конструктор плагина. В нем может быть написана произвольная логика,
        /// которая отработает при загрузке плагина (например, подписка на события).
        /// </summary>
        public EntryPoint()
        {
            this.subscriptions = new System.Collections.Generic.Stack<IDisposable>();
            try
            {
                // The logger and SailPlayPlugin.PluginContext are set up first; if either throws,
                // the view session and the plugin are never started.
                this.InitializeComponents();

                ViewSession.Initialize();
                SailPlayPlugin.Plugin.Run(this.subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
            }
            catch (Exception error)
            {
                // Startup errors go straight to the host log, because the Serilog logger may not
                // exist yet.
                Resto.Front.Api.PluginContext.Log.Error(error.Message, error);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }

        /// <summary>
        /// Sets the Sentry user id to the host terminal id, or leaves it null when the host returns
        /// no terminal.
        /// </summary>
        private sealed class SentryScopeStateProcessor : Sentry.ISentryScopeStateProcessor
        {
            public void Apply(Sentry.Scope scope, object state)
            {
                var terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
                scope.User = new Sentry.SentryUser
                {
                    Id = terminal?.Id.ToString()
                };
            }
        }

        private static void InitializeLogger()
        {
            // No minimum level is set, so Serilog's default of Information applies and Debug or
            // Verbose events reach no sink.
            Log.Logger = new LoggerConfiguration()
               .Enrich.WithProperty("ProjectName", Consts.ProjectName)
               .Enrich.WithProperty("SourceName", Consts.SourceName)
               .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
               .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
               .WriteTo
               .Http(Consts.ElkUrl, null)
               .WriteTo
               .Sentry(item =>
               {
                   item.Dsn = Consts.SentryDsn;
                   item.SentryScopeStateProcessor = new SentryScopeStateProcessor();
                   item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                   item.Environment = Consts.ReleaseType;
                   item.Release = Consts.ReleaseVersion;

                   // Events below Warning are neither sent to Sentry nor kept as breadcrumbs, but
                   // they still reach the HTTP and host sinks.
                   item.MinimumBreadcrumbLevel = LogEventLevel.Warning;
                   item.MinimumEventLevel = LogEventLevel.Warning;

                   item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                   item.DefaultTags.Add("SourceName", Consts.SourceName);
                   item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                   item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                   AddIikoTags(item);
               })
               .WriteTo
               .IikoSink()
               .CreateLogger();
        }

        /// <summary>
        /// Terminal and restaurant tags are read from the host once, when the logger is built.
        /// </summary>
        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            var terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);

            var restaurant = Resto.Front.Api.PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        /// <summary>
        /// Метод, который вызовется при выгрузке плагина из системы.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Runs before the subscriptions are released. COM objects the host has already
                // released are ignored without logging; other errors are logged and shutdown goes
                // on.
                SailPlayPlugin.Plugin.Stop();
            }
            catch (InvalidComObjectException) { }
            catch (Exception error)
            {
                Resto.Front.Api.PluginContext.Log.Error(error.Message, error);
            }

            // Pops in reverse push order, so later subscriptions are disposed first; a failure is
            // logged and the loop still empties the stack.
            while (this.subscriptions.Any())
            {
                try
                {
                    this.subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException) { }
                catch (Exception error)
                {
                    Resto.Front.Api.PluginContext.Log.Error(error.Message, error);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception error)
            {
                Resto.Front.Api.PluginContext.Log.Error(error.Message, error);
            }

            // Flushes buffered events to all sinks; the last message then goes to the host log
            // directly.
            Log.CloseAndFlush();
            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
