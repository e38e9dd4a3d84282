/*
 * Supplies localized antispam texts for bases status notifications. These are event-log messages
 * for outdated and up-to-date bases, plus an email subject and body for outdated bases. The issue
 * date arrives already formatted and is inserted as given. The subject and body also carry the
 * local machine's host name.
 */
using System.Net;
using Enterprise.Common.Localizing;
using Enterprise.Updater.Tasks;

namespace Updater.BusinessRules.SecurityForExchange.Tasks
{
    public class AntispamBasesStatusNotificationMessagesProvider : IBasesStatusNotificationMessagesProvider
    {
        public AntispamBasesStatusNotificationMessagesProvider(IResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }


        public string GetBasesOutdated(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntispamBasesOutdatedEventLogMessage(formattedBasesIssueDate);
        }

        public string GetBasesUpToDate(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntispamBasesUpToDateEventLogMessage(formattedBasesIssueDate);
        }

        public string GetBasesOutdatedEmailSubject()
        {
            // Dns.GetHostName is called on every request, so the text always shows the machine's
            // current name.
            return _resourceProvider.GetString_Updater_AntispamBasesOutdatedNotificationSubject(Dns.GetHostName());
        }

        public string GetBasesOutdatedEmailBody(string formattedBasesIssueDate)
        {
            return _resourceProvider.GetString_Updater_AntispamBasesOutdatedNotificationBody(formattedBasesIssueDate, Dns.GetHostName());
        }


        private readonly IResourceProvider _resourceProvider;
    }
}
