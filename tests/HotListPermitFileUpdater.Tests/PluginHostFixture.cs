/*
 * Test fixture that hosts the plug-in as the server does. The constructor overwrites the given
 * config's event numbers and list path, and stores the serialized config in a new plug-in role's
 * entity mapping. It then adds the role to a fresh engine and loads the plug-in. Tests call
 * RaiseSchedule, then read RaisedEvents and HasWarning. Dispose disposes the plug-in and deletes
 * the fixture's temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Plugin;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Enums;

namespace HotListPermitFileUpdater.Tests
{
    /// <summary>
    /// Loads the plug-in for a role holding a configuration, as the server does, against the servers that test.sh starts.
    /// </summary>
    public sealed class HostedPlugin : IDisposable
    {
        /// <summary>
        /// These are the custom event numbers for every fixture.
        /// </summary>
        public const int ScheduleEvent = 100, SuccessEvent = 101, FailEvent = 102;

        public HostedPlugin(Config config)
        {
            // The caller's Config object is changed in place.
            config.ScheduleEvent = ScheduleEvent;
            config.SuccessEvent = SuccessEvent;
            config.FailEvent = FailEvent;
            // Folder is already set here, because property initializers run before the constructor
            // body; each fixture gets its own temp folder.
            config.HotListPermitPath = Path.Combine(Folder, "list.txt");
            Role = new Role { Type = RoleType.PluginStorage, SubType = HotListPermitFileUpdaterPluginDescriptor.PluginIdentifier };
            // Serialize comes after the overrides so the role's XML carries them.
            Role.EntityMappings.Add(new EntityMapping { XmlInfo = config.Serialize(), LocalEntityId = Role.Guid, RoleId = Role.Guid });
            Engine.AddEntity(Role);
            // The role is added first because LoadPlugin passes only its Guid, and GetEntity
            // returns null for a Guid the engine does not hold.
            Engine.LoadPlugin(Plugin, Role.Guid);
        }

        /// <summary>
        /// A missing variable throws with a hint instead of giving null.
        /// </summary>
        public static string Env(string name) => Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests through ./test.sh");

        /// <summary>Writes a list on the servers' folder and gives its name there.</summary>
        public static string ServeList(string content)
        {
            // A random name keeps tests that share the servers' folder from overwriting each
            // other's lists.
            var name = "list-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(Env("HLP_FILES_DIR"), name), content);
            return name;
        }

        public Engine Engine { get; } = new Engine();

        public Role Role { get; }

        public HotListPermitFileUpdaterPlugin Plugin { get; } = new HotListPermitFileUpdaterPlugin();

        public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hlp-test-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The schedule event is dropped, so a run that raised only the success event gives [101].
        /// </summary>
        public int[] RaisedEvents => Engine.ActionManager.RaisedCustomEvents.Select(raised => raised.EventId).Where(id => id != ScheduleEvent).ToArray();

        public bool HasWarning => Plugin.PluginState.Any(entry => entry.IsWarning);

        public void RaiseSchedule() => Engine.ActionManager.RaiseCustomEvent(new CustomEventId(ScheduleEvent), SdkGuids.SystemConfiguration);

        public void Dispose()
        {
            Plugin.Dispose();
            // The plug-in is disposed before the folder holding its list is deleted recursively.
            Directory.Delete(Folder, true);
        }
    }
}
