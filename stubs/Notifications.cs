// Stand-in for the maker's framework (notifications, KSC integration, e-mailing, module diagnostics): the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.Localizing;
using Enterprise.Ksc.Integration.Interfaces;

namespace Enterprise.Notifications
{
    public interface IEntitiesProvider
    {
        IDictionary<string, string> GetEntities();
    }

    public abstract class CommonInformationEntityProviderBase : IEntitiesProvider
    {
        private readonly IEntitiesProvider _entitiesProvider;
        private readonly IDictionary<string, string> _entityValues;

        protected CommonInformationEntityProviderBase(IEntitiesProvider entitiesProvider, IResourceProvider resourceProvider, IDictionary<string, string> entityValues)
        {
            _entitiesProvider = entitiesProvider;
            _entityValues = entityValues;
        }

        /// <summary>A notification template's entities, name to value: the entities provider's and this provider's own.</summary>
        public IDictionary<string, string> GetEntities()
        {
            var entities = new Dictionary<string, string>(_entitiesProvider.GetEntities());
            foreach (var entity in _entityValues)
                entities[entity.Key] = entity.Value;
            return entities;
        }
    }
}

namespace Enterprise.Notifications.Providers
{
    public sealed class EmptyEntitiesProvider : Enterprise.Notifications.IEntitiesProvider
    {
        public IDictionary<string, string> GetEntities() => new Dictionary<string, string>();
    }
}

namespace Enterprise.Ksc.Integration.Interfaces
{
    public class KscEvent
    {
        public KscEvent(string eventType, string description)
        {
            EventType = eventType;
            Description = description;
        }

        public string EventType { get; }
        public string Description { get; }
    }

    public class KscEventSettings
    {
        private readonly string _eventType;

        public KscEventSettings(string eventType)
        {
            _eventType = eventType;
        }

        public KscEvent ToKscEventWithDescription(string description) => new KscEvent(_eventType, description);
    }
}

namespace Kse.Ksc.Integration.Interfaces
{
    public interface IKseProductSpecificKscEventsNotifier
    {
        void NotifyEvent(KscEvent kscEvent);
    }
}

namespace Common.Emailing
{
    public static class EmailHelper
    {
        public static string[] SplitRecipients(string recipients)
            => recipients.Split(';', ',').Select(recipient => recipient.Trim()).ToArray();
    }
}

namespace Common.Notifications
{
    public enum NotificationEvents
    {
        EmailNotification,
        EventLogNotification,
    }
}

namespace Common.Configuration.Diagnostics
{
    public interface IModuleDiagnosticsSubset
    {
        bool IsModuleWorkingCorrectly { get; set; }
        string ErrorMessage { get; set; }
    }
}
