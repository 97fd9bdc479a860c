// Stand-in for the Lantedor SDK: the base of a server plug-in, which the Security Center server loads for a role.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.EventsArgs;

namespace Lantedor.Sdk.EventsArgs
{
    public class ReportQueryReceivedEventArgs : EventArgs
    {
    }
}

namespace Lantedor.Sdk.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginPropertyAttribute : Attribute
    {
        public PluginPropertyAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    public abstract class PluginDescriptor
    {
        public abstract string Description { get; }

        public abstract string Name { get; }

        public abstract Guid PluginGuid { get; }

        public abstract string SpecificDefaultConfig { get; }
    }

    public class PluginStateEntry
    {
        public PluginStateEntry(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        public bool IsWarning { get; set; }

        public override string ToString()
        {
            return (IsWarning ? "[warning] " : "") + Name + ": " + Description;
        }
    }

    public abstract class Plugin : IDisposable
    {
        private readonly Dictionary<string, PluginStateEntry> m_pluginState = new Dictionary<string, PluginStateEntry>();

        public IEngine Engine { get; private set; }

        public Logger Logger { get; private set; }

        /// <summary>The guid of the role that the plug-in runs for.</summary>
        public Guid PluginGuid { get; private set; }

        /// <summary>The state entries that the host shows for the role, the latest of each name.</summary>
        public IEnumerable<PluginStateEntry> PluginState => m_pluginState.Values;

        public abstract List<EventType> SupportedEventSubscription { get; }

        public void Dispose()
        {
            Dispose(true);
        }

        internal void Load(IEngine engine, Guid roleGuid)
        {
            Engine = engine;
            PluginGuid = roleGuid;
            Logger = Logger.CreateInstanceLogger(this);
            OnPluginLoaded();
        }

        protected void ModifyPluginState(PluginStateEntry entry)
        {
            m_pluginState[entry.Name] = entry;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected internal abstract void OnPluginLoaded();

        protected abstract void OnQueryReceived(ReportQueryReceivedEventArgs args);
    }
}
