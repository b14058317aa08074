// Stand-in for Sentry's Serilog sink (Sentry.Serilog), which is not served here: it hands Serilog events on
// to the Sentry package as events and breadcrumbs.
using System;
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    internal sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions options;
        private readonly IDisposable sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            this.options = options;
            sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            string message = logEvent.RenderMessage();
            if (logEvent.Level >= options.MinimumEventLevel)
            {
                var sentryEvent = new SentryEvent(logEvent.Exception) { Message = message, Level = Map<SentryLevel>(logEvent.Level) };
                SentrySdk.CaptureEvent(sentryEvent, scope => options.SentryScopeStateProcessor.Apply(scope, logEvent));
            }
            if (logEvent.Level >= options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: Map<BreadcrumbLevel>(logEvent.Level));
            }
        }

        /// <summary>Serilog's Verbose and Debug become Debug, Information becomes Info; the other names match.</summary>
        private static T Map<T>(LogEventLevel level) => (T)Enum.Parse(typeof(T),
            level <= LogEventLevel.Debug ? "Debug" : level == LogEventLevel.Information ? "Info" : level.ToString());

        /// <summary>Flushes what is pending and closes the SDK.</summary>
        public void Dispose() => sdk.Dispose();
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration writeTo, Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return writeTo.Sink(new SentrySink(options));
        }
    }
}
