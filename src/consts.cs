/*
 * Constants read by the logger setup and plugin start-up for tags, destinations and release data.
 */
using System;
using Plugin.Extensions;

namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;

        /// <summary>
        /// Read from environment variables once, when the class is first used; the built-in values
        /// apply only when a variable is unset.
        /// </summary>
        public static readonly string SentryDsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "https://SENTRY_PUBLIC_KEY@sentry.vendor.example/56";
        public static readonly string ElkUrl = Environment.GetEnvironmentVariable("ELK_URL") ?? "https://logs.vendor.example";
        public const string ReleaseVersion = "2.0.0.657370037";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        public const string PluginName = "SailPlayPlugin";
    }
}
