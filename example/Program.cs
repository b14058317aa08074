// Does the terminal's part: gives the host a terminal and a restaurant, loads the plugin, raises two order
// changes and unloads it.
using System;
using Resto.Front.Api;

PluginContext.Operations.HostTerminal = new Terminal { Id = Guid.NewGuid(), Name = "Terminal 1" };
PluginContext.Operations.HostRestaurant = new Restaurant { Name = "Restaurant 1", DepartmentCode = "R1" };
var plugin = new Plugin.EntryPoint();
PluginContext.Notifications.RaiseOrderChanged(new Order { Number = 1 });
PluginContext.Notifications.RaiseOrderChanged(new Order { Number = 2 });
plugin.Dispose();
