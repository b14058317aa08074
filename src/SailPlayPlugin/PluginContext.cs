using Resto.Front.Api;

namespace SailPlayPlugin
{
    /// <summary>
    /// The terminal services the plugin core works with.
    /// </summary>
    public static class PluginContext
    {
        public static NotificationService Notifications { get; private set; }

        public static void Initialize()
        {
            Notifications = Resto.Front.Api.PluginContext.Notifications;
        }
    }
}
