/*
 * Sends bases status notifications through the channels held in BasesStatusNotifierParameters.
 * NotifyOutdated writes to the event logger, emails the configured recipients, writes two events
 * to the component log and sends a KSC event. NotifyUpToDate does the same without email.
 * NotificationListSubset and EmailSendingSettingsSubset must be set before NotifyOutdated, because
 * recipients are read from them at send time. The channels run in a fixed order with no exception
 * handling, so a failure in one skips the ones after it.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.Notifications;
using Common.Emailing;
using Common.Notifications;
using Configuration.SecurityForExchange;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Scheduling;
using Enterprise.Common.Updater;
using Enterprise.Configuration.Subsets.Notifications;
using Enterprise.Ksc.Integration.Interfaces;
using Kse.Ksc.Integration.Interfaces;

namespace Updater.BusinessRules.SecurityForExchange.Tasks
{
    public sealed class BasesStatusNotifier : IBasesStatusNotifier
    {
        public BasesStatusNotifier(BasesStatusNotifierParameters parameters)
        {
            _parameters = parameters;
        }


        public INotificationListSubset5 NotificationListSubset { get; set; }

        public IEmailSendingSettingsSubset EmailSendingSettingsSubset { get; set; }


        public void NotifyOutdated(string emailBody, string emailSubject, string eventLogMessage, EventSeverity eventLogSeverity)
        {
            NotifyToEventLog(eventLogMessage, _parameters.BasesOutdateEventId, eventLogSeverity);
            NotifyByEmail(emailBody, emailSubject);
            NotifyToComponentLog();
            NotifyToKsc(_parameters.BasesOutdatedEventSettings, eventLogMessage);
        }

        public void NotifyUpToDate(string eventLogMessage)
        {
            NotifyToEventLog(eventLogMessage, _parameters.BasesUpToDateEventId, EventSeverity.Success);
            NotifyToComponentLog();
            NotifyToKsc(_parameters.BasesUpToDateEventSettings, eventLogMessage);
        }

        private void NotifyByEmail(string emailBody, string emailSubject)
        {
            var recipients = GetRecipients();
            // No email is built or sent when no recipient remains, for example when both send
            // flags are off.
            if (!recipients.Any())
                return;

            _parameters.EmailSender.SendEmail(CreateEmailMessage(recipients, emailBody, emailSubject));
        }

        private void NotifyToEventLog(string eventLogMessage, int eventId, EventSeverity severity)
        {
            _parameters.EventLogger.Write(eventLogMessage, severity, "Updater", eventId);
        }

        private void NotifyToComponentLog()
        {
            // Both event types are written on every notification, whether the bases are outdated
            // or up to date.
            _parameters.ComponentLogger.Write(_parameters.EventlogEventType);
            _parameters.ComponentLogger.Write(_parameters.EmailEventType);
        }

        private void NotifyToKsc(KscEventSettings kscEventSettings, string description)
        {
            _parameters.KscEventsNotifier.NotifyEvent(kscEventSettings.ToKscEventWithDescription(description));
        }

        private List<string> GetRecipients()
        {
            ICommonSystemEventsNotificationsSettings eventsSettings = NotificationListSubset.BasesNotificationsSettings;
            var administratorAddress = EmailSendingSettingsSubset.AdministratorEmailAddress;

            var recipients = new List<string>();
            // Additional addresses come first, then the administrator's. Duplicates are not
            // removed, so an administrator address also listed among the additional addresses is
            // added twice.
            if (eventsSettings.DoSendToAdditionalAddresses)
                recipients.AddRange(EmailHelper.SplitRecipients(eventsSettings.AdditionalAddresses));
            if (eventsSettings.DoSendToAdministrator)
                recipients.AddRange(EmailHelper.SplitRecipients(administratorAddress));

            // Blank entries are dropped here. An empty administrator address therefore adds no
            // recipient.
            return recipients.Where(recipient => recipient.IsNotBlank()).ToList();
        }

        private static EmailMessage CreateEmailMessage(IList<string> recipients, string body, string subject)
        {
            var emailMessage = new EmailMessage();
            emailMessage.ToRecipients.AddRange(recipients);
            emailMessage.Body = body;
            emailMessage.Subject = subject;
            // The body is sent as plain text, so the localized body goes out as it is.
            emailMessage.BodyType = EmailMessageBodyType.PlainText;
            return emailMessage;
        }


        private readonly BasesStatusNotifierParameters _parameters;
    }
}
