/*
 * Logs each order change the terminal reports while the core runs. Run sets the shared running
 * flag, subscribes through PluginContext, whose Initialize must come first or Notifications is
 * null, and pushes the subscription onto the caller's stack.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace SailPlayPlugin
{
    /// <summary>
    /// The plugin core: acts on the terminal's order changes from Run until Stop.
    /// </summary>
    public static class Plugin
    {
        private static volatile bool running;

        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            running = true;
            // The subscription stays active after Stop; it is the running check inside that
            // silences the handler.
            subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(order =>
            {
                if (running)
                {
                    Log.Information("Order {Number} changed.", order.Number);
                }
            }));
            Log.Information("Plugin {Project:l} started: {Type:l} {Version:l}.", projectName, releaseType, releaseVersion);
        }

        public static void Stop()
        {
            running = false;
        }
    }
}
