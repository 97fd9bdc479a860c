// Example host: plays the Security Center server's part with the Lantedor SDK stand-in (stubs/Lantedor.Sdk).
// It puts a plug-in role holding the configuration into the engine, loads the plug-in for that role,
// raises the configured schedule event once and prints the plugin state and the events that were raised.
using System;
using System.IO;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Plugin;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Enums;

namespace PluginHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: PluginHost.exe CONFIGURATION.xml");
                return 2;
            }

            var xml = File.ReadAllText(args[0]);
            var engine = new Engine();
            var role = new Role { Name = "HotList Permit File Updater", Type = RoleType.PluginStorage, SubType = HotListPermitFileUpdaterPluginDescriptor.PluginIdentifier };
            role.EntityMappings.Add(new EntityMapping { XmlInfo = xml, LocalEntityId = role.Guid, RoleId = role.Guid });
            engine.AddEntity(role);

            using (var plugin = new HotListPermitFileUpdaterPlugin())
            {
                engine.LoadPlugin(plugin, role.Guid);
                var scheduleEvent = Config.Deserialize(xml).ScheduleEvent;
                engine.ActionManager.RaiseCustomEvent(new CustomEventId(scheduleEvent), SdkGuids.SystemConfiguration);

                Console.WriteLine("Plugin state:");
                foreach (var entry in plugin.PluginState)
                {
                    Console.WriteLine("  " + entry);
                }
            }

            Console.WriteLine("Custom events raised:");
            foreach (var raised in engine.ActionManager.RaisedCustomEvents)
            {
                Console.WriteLine("  " + raised.EventId);
            }
            return 0;
        }
    }
}
