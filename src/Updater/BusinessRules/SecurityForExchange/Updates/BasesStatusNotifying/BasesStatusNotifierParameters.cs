/*
 * Groups the collaborators and identifiers that BasesStatusNotifier uses into one object. These
 * are an email sender, a component logger with the two event types it writes, an event-log logger,
 * a KSC event notifier, and separate KSC settings and event-log ids for the outdated and
 * up-to-date cases. Every value is set once in the constructor and can only be read afterwards.
 */
using Common.Notifications;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Ksc.Integration.Interfaces;
using Kse.Ksc.Integration.Interfaces;

namespace Updater.BusinessRules.SecurityForExchange.Tasks
{
    public sealed class BasesStatusNotifierParameters
    {
        public BasesStatusNotifierParameters(IEmailSender emailSender, IComponentLogger<NotificationEvents> componentLogger, NotificationEvents emailEventType, NotificationEvents eventlogEventType, IEventLogLogger eventLogger, IKseProductSpecificKscEventsNotifier kscEventsNotifier, KscEventSettings basesOutdatedEventSettings, KscEventSettings basesUpToDateEventSettings, int basesOutdateEventId, int basesUpToDateEventId)
        {
            EmailSender = emailSender;
            ComponentLogger = componentLogger;
            EmailEventType = emailEventType;
            EventlogEventType = eventlogEventType;
            EventLogger = eventLogger;
            KscEventsNotifier = kscEventsNotifier;
            BasesOutdatedEventSettings = basesOutdatedEventSettings;
            BasesUpToDateEventSettings = basesUpToDateEventSettings;
            BasesOutdateEventId = basesOutdateEventId;
            BasesUpToDateEventId = basesUpToDateEventId;
        }


        public IEmailSender EmailSender { get; }
        public IComponentLogger<NotificationEvents> ComponentLogger { get; }
        /// <summary>
        /// The notifier writes both event types for outdated and up-to-date notifications alike;
        /// they are not chosen by case.
        /// </summary>
        public NotificationEvents EmailEventType { get; }
        public NotificationEvents EventlogEventType { get; }
        public IEventLogLogger EventLogger { get; }
        public IKseProductSpecificKscEventsNotifier KscEventsNotifier { get; }
        public KscEventSettings BasesOutdatedEventSettings { get; }
        public KscEventSettings BasesUpToDateEventSettings { get; }
        /// <summary>
        /// Event-log id for outdated notifications; BasesUpToDateEventId below serves up-to-date
        /// notifications.
        /// </summary>
        public int BasesOutdateEventId { get; }
        public int BasesUpToDateEventId { get; }
    }
}
