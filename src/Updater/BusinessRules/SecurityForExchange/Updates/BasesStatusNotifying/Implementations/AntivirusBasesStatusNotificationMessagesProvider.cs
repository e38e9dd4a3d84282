/*
 * Supplies localized antivirus texts for bases status notifications. It builds event-log messages
 * for outdated and up-to-date bases and an email subject and body for outdated bases. Each text
 * comes from a resource string; the caller's preformatted issue date is inserted unchanged, and
 * the email texts also include the local host name.
 */
using System.Net;
using Enterprise.Common.Localizing;
using Enterprise.Updater.Tasks;

namespace Updater.BusinessRules.SecurityForExchange.Tasks
{
    public class AntivirusBasesStatusNotificationMessagesProvider : IBasesStatusNotificationMessagesProvider
    {
        public AntivirusBasesStatusNotificationMessagesProvider(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        public string GetBasesOutdated(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntivirusBasesOutdatedEventLogMessage(formattedBasesIssueDate);
        }

        public string GetBasesUpToDate(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntivirusBasesUpToDateEventLogMessage(formattedBasesIssueDate);
        }

        /// <summary>
        /// The subject takes only the host name and no date, so it is identical for every outdated
        /// notification sent from one machine.
        /// </summary>
        public string GetBasesOutdatedEmailSubject()
        {
            return _resourceProvider.GetString_Updater_AntivirusBasesOutdatedNotificationSubject(Dns.GetHostName());
        }

        public string GetBasesOutdatedEmailBody(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntivirusBasesOutdatedNotificationBody(formattedBasesIssueDate, Dns.GetHostName());
        }

        private readonly IResourceProvider _resourceProvider;
    }
}
