// Stand-in for the Lantedor SDK: the engine that the Security Center server and the Config Tool hand in.
// It keeps the entities in memory and delivers the custom events that are raised through it.
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Enums;
using Lantedor.Sdk.Queries;

namespace Lantedor.Sdk
{
    public enum EventType
    {
        None,
        CustomEvent,
    }

    public static class SdkGuids
    {
        public static readonly Guid SystemConfiguration = new Guid("{00000000-0000-0000-0000-000000000007}");
    }

    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(EventType eventType)
        {
            EventType = eventType;
        }

        public EventType EventType { get; }
    }

    public class EntityInvalidatedEventArgs : EventArgs
    {
        public EntityInvalidatedEventArgs(Guid entityGuid, bool isLocalUpdate)
        {
            EntityGuid = entityGuid;
            IsLocalUpdate = isLocalUpdate;
        }

        public Guid EntityGuid { get; }

        public bool IsLocalUpdate { get; }
    }

    public interface IEngine
    {
        event EventHandler<EventReceivedEventArgs> EventReceived;

        event EventHandler<EntityInvalidatedEventArgs> EntityInvalidated;

        ActionManager ActionManager { get; }

        ReportManager ReportManager { get; }

        TransactionManager TransactionManager { get; }

        Entity GetEntity(Guid guid);

        EntityType GetEntityType(Guid guid);
    }

    public class Engine : IEngine
    {
        private readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();

        public Engine()
        {
            ActionManager = new ActionManager(this);
            ReportManager = new ReportManager(this);
            TransactionManager = new TransactionManager();
            AddEntity(new SystemConfiguration());
        }

        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public event EventHandler<EntityInvalidatedEventArgs> EntityInvalidated;

        public ActionManager ActionManager { get; }

        public ReportManager ReportManager { get; }

        public TransactionManager TransactionManager { get; }

        internal IEnumerable<Entity> Entities => m_entities.Values;

        public Entity GetEntity(Guid guid)
        {
            return m_entities.TryGetValue(guid, out var entity) ? entity : null;
        }

        public EntityType GetEntityType(Guid guid)
        {
            return GetEntity(guid)?.EntityType ?? EntityType.None;
        }

        #region Host

        public void AddEntity(Entity entity)
        {
            m_entities[entity.Guid] = entity;
        }

        /// <summary>Loads a plug-in for its role, as the server does when the role starts.</summary>
        public void LoadPlugin(Plugin.Plugin plugin, Guid roleGuid)
        {
            plugin.Load(this, roleGuid);
        }

        /// <summary>Tells the subscribers that an entity changed; a change made by another application is not local.</summary>
        public void InvalidateEntity(Guid entityGuid, bool isLocalUpdate)
        {
            EntityInvalidated?.Invoke(this, new EntityInvalidatedEventArgs(entityGuid, isLocalUpdate));
        }

        internal void DeliverEvent(EventReceivedEventArgs args)
        {
            EventReceived?.Invoke(this, args);
        }

        #endregion Host
    }

    public class ActionManager
    {
        private readonly Engine m_engine;
        private readonly List<(int EventId, Guid Source)> m_raisedCustomEvents = new List<(int, Guid)>();

        internal ActionManager(Engine engine)
        {
            m_engine = engine;
        }

        public IReadOnlyList<(int EventId, Guid Source)> RaisedCustomEvents => m_raisedCustomEvents;

        public void RaiseCustomEvent(CustomEventId customEventId, Guid sourceEntity)
        {
            m_raisedCustomEvents.Add((customEventId.Id, sourceEntity));
            m_engine.DeliverEvent(new CustomEventReceivedEventArgs(customEventId.Id));
        }
    }

    public class ReportManager
    {
        private readonly Engine m_engine;

        internal ReportManager(Engine engine)
        {
            m_engine = engine;
        }

        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            if (reportType != ReportType.Configuration) throw new NotSupportedException(reportType.ToString());
            return new EntityConfigurationQuery(() => m_engine.Entities.ToList());
        }
    }

    public class TransactionManager
    {
        public bool IsTransactionActive { get; private set; }

        public void CreateTransaction()
        {
            if (IsTransactionActive) throw new InvalidOperationException("A transaction is already active.");
            IsTransactionActive = true;
        }

        public void CommitTransaction(bool rollBackOnFailure)
        {
            if (!IsTransactionActive) throw new InvalidOperationException("No transaction is active.");
            IsTransactionActive = false;
        }
    }
}
