// Stand-in for the Lantedor SDK: the entities that the plug-in and its config page read, held in memory.
using System;
using System.Collections.Generic;
using System.Security;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Enums;

namespace Lantedor.Sdk.Enums
{
    public enum EntityType
    {
        None,
        Role,
        HotlistRule,
        Permit,
        SystemConfiguration,
    }

    public enum RoleType
    {
        None,
        PluginStorage,
    }

    public enum ReportType
    {
        Configuration,
    }
}

namespace Lantedor.Sdk.Entities
{
    public abstract class Entity
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public abstract EntityType EntityType { get; }
    }

    public class EntityMapping
    {
        public string XmlInfo { get; set; }

        public Guid LocalEntityId { get; set; }

        public Guid RoleId { get; set; }
    }

    public class RestrictedConfiguration
    {
        private readonly Dictionary<string, SecureString> m_privateValues = new Dictionary<string, SecureString>();

        public void SetPrivateValue(string key, SecureString value)
        {
            m_privateValues[key] = value;
        }

        public bool TryGetPrivateValue(string key, out SecureString value)
        {
            return m_privateValues.TryGetValue(key, out value);
        }
    }

    public class Role : Entity
    {
        public override EntityType EntityType => EntityType.Role;

        public RoleType Type { get; set; }

        public Guid SubType { get; set; }

        public List<EntityMapping> EntityMappings { get; set; } = new List<EntityMapping>();

        public RestrictedConfiguration RestrictedConfiguration { get; } = new RestrictedConfiguration();

        public string SpecificConfiguration { get; set; }
    }

    public class Permit : Entity
    {
        public override EntityType EntityType => EntityType.Permit;

        public string ContentFilePath { get; set; }
    }

    public class HotlistRule : Entity
    {
        // The SDK keeps the hotlist's file in its inner rule object, which the config page reads by reflection.
        private readonly HotlistRuleContent m_boHotlistRule;

        public HotlistRule(string contentFilePath)
        {
            m_boHotlistRule = new HotlistRuleContent { ContentFilePath = contentFilePath };
        }

        public override EntityType EntityType => EntityType.HotlistRule;

        private class HotlistRuleContent
        {
            public string ContentFilePath { get; set; }
        }
    }

    public class SystemConfiguration : Entity
    {
        public static readonly Guid SystemConfigurationGuid = SdkGuids.SystemConfiguration;

        public SystemConfiguration()
        {
            Guid = SystemConfigurationGuid;
            Name = "System configuration";
        }

        public override EntityType EntityType => EntityType.SystemConfiguration;

        public List<CustomEvent> CustomEvents { get; } = new List<CustomEvent>();
    }
}

namespace Lantedor.Sdk.Entities.CustomEvents
{
    public class CustomEvent
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class CustomEventId
    {
        public CustomEventId(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    public class CustomEventReceivedEventArgs : EventReceivedEventArgs
    {
        public CustomEventReceivedEventArgs(int customEventId) : base(EventType.CustomEvent)
        {
            CustomEventId = customEventId;
        }

        public int CustomEventId { get; }
    }
}
