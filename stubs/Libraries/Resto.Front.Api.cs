// Stand-in for the terminal's plugin API (Resto.Front.Api): the terminal is a host program that can't be had
// here. It writes the terminal's log to standard output, returns the terminal and restaurant the host was
// given, and passes on the order changes the host raises. It checks no licence and grants none.
using System;
using System.Reactive.Subjects;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public static class PluginContext
    {
        public static readonly LogService Log = new LogService();
        public static readonly OperationService Operations = new OperationService();
        public static readonly NotificationService Notifications = new NotificationService();
    }

    public sealed class LogService
    {
        public void Info(string message) => Console.WriteLine("INFO " + message);
        public void Warn(string message) => Console.WriteLine("WARN " + message);
        public void Error(string message) => Console.WriteLine("ERROR " + message);
        public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + " " + exception);
    }

    public sealed class OperationService
    {
        /// <summary>Set by the host.</summary>
        public Terminal HostTerminal { get; set; }
        /// <summary>Set by the host.</summary>
        public Restaurant HostRestaurant { get; set; }

        public Terminal GetHostTerminal() => HostTerminal;
        public Restaurant GetHostRestaurant() => HostRestaurant;
    }

    public sealed class NotificationService
    {
        private readonly Subject<Order> orderChanged = new Subject<Order>();

        public IObservable<Order> OrderChanged => orderChanged;

        /// <summary>Called by the host when an order changes.</summary>
        public void RaiseOrderChanged(Order order) => orderChanged.OnNext(order);
    }

    public sealed class Terminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Restaurant
    {
        public string Name { get; set; }
        public string DepartmentCode { get; set; }
    }

    public sealed class Order
    {
        public int Number { get; set; }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}
