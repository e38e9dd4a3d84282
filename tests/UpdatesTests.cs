/*
 * Tests update-related services with mocked collaborators: the antispam transaction manager's
 * order of backup, saving and restore; a logging decorator around the update service; a
 * bases-status notifier that writes to the event log, the component log, Ksc and email; message
 * providers; and an outdated-entity provider. Texts come from the real product resource strings,
 * so the expected messages are the actual resource values. The notifier's recipients and settings
 * are injected through properties after construction, in CreateNotifier.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Common.Notifications;
using Configuration.SecurityForExchange.Notifications;
using Configuration.SecurityForExchange.Updates;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Notifications;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Ksc.Integration.Interfaces;
using Enterprise.Updater.Tasks;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Enterprise.UpdaterFacade;
using Enterprise.UpdaterFacade.UpdaterServices;
using Enterprise.UpdaterPDK.Interfaces;
using Kse.Ksc.Integration.Interfaces;
using Moq;
using Updater.BusinessRules.SecurityForExchange;
using Updater.BusinessRules.SecurityForExchange.Tasks;
using Updater.BusinessRules.SecurityForExchange.UpdaterServices;
using Xunit;

namespace Security.Tests
{
    public class UpdatesTests
    {
        /// <summary>
        /// The real resource manager supplies the strings, so the log and message texts asserted
        /// below must match the product resources exactly.
        /// </summary>
        private readonly IResourceProvider _resources = new ResourceManagerResourceProvider(ProductStrings.ResourceManager);
        private readonly Mock<IComponentLogger> _logger = new Mock<IComponentLogger>();
        private readonly Mock<IEmailSender> _emailSender = new Mock<IEmailSender>();
        private readonly Mock<IComponentLogger<NotificationEvents>> _notificationLogger = new Mock<IComponentLogger<NotificationEvents>>();
        private readonly Mock<IEventLogLogger> _eventLog = new Mock<IEventLogLogger>();
        private readonly Mock<IKseProductSpecificKscEventsNotifier> _ksc = new Mock<IKseProductSpecificKscEventsNotifier>();

        [Fact]
        public void TransactionManager_BacksUpOnBeginAndRestoresBasesAndStatusOnRollback()
        {
            // Every mock callback appends a label to this one list, so the final assertion checks
            // the exact order of calls across the backuper, the rollback performer, the
            // configuration saves and the logger.
            var steps = new List<string>();
            var backuper = new Mock<IBasesBackuper>();
            backuper.Setup(b => b.Backup()).Callback(() => steps.Add("backup"));
            backuper.Setup(b => b.Restore()).Callback(() => steps.Add("restore"));
            var rollbackActions = new Mock<IRollbackActionsPerformer>();
            rollbackActions.Setup(r => r.PerformRollbackActions()).Callback(() => steps.Add("rollback actions"));
            // SetupAllProperties records IsTransactionOpen as the manager writes it, so each Save
            // callback can see the flag as it was at that moment.
            var transaction = new Mock<IAntispamUpdaterTransactionSubset>().SetupAllProperties().Object;
            var statusAtBegin = Mock.Of<IAntispamUpdateStatusSubset>();
            var configuration = new Mock<IConfigurationManager>();
            configuration.Setup(c => c.Load<IAntispamUpdaterTransactionSubset>()).Returns(transaction);
            configuration.Setup(c => c.Load<IAntispamUpdateStatusSubset>()).Returns(statusAtBegin);
            configuration.Setup(c => c.Save(transaction)).Callback(() => steps.Add("transaction open: " + transaction.IsTransactionOpen));
            configuration.Setup(c => c.Save(statusAtBegin)).Callback(() => steps.Add("status saved"));
            var logger = new Mock<IComponentLogger<UpdaterTransactionManagerEvents>>();
            logger.Setup(l => l.Write(It.IsAny<UpdaterTransactionManagerEvents>())).Callback<UpdaterTransactionManagerEvents>(e => steps.Add(e.ToString()));
            var manager = new AntispamUpdaterTransactionManager(backuper.Object, rollbackActions.Object, configuration.Object, logger.Object);

            manager.BeginTransaction();
            manager.RollbackTransaction();

            // Begin backs up first, then saves the transaction as open, then logs. Rollback runs
            // the rollback actions, restores the bases, saves the status subset, saves the
            // transaction as closed, and then logs.
            Assert.Equal(
                new[] { "backup", "transaction open: True", "TransactionBegun", "rollback actions", "restore", "status saved", "transaction open: False", "TransactionRolledBack" },
                steps);
        }

        [Fact]
        public void UpdateLogging_PassesEveryCallOnAndLogsAFailedUpdate()
        {
            var service = new Mock<IUpdateService>();
            // The vendor source and the AVS and KAS components are what the expected error text
            // reports.
            var arguments = new UpdateServiceArguments(
                UpdateSource.CreateVendorUpdateSource(),
                new BasesParametersWithInstructionSet("bases", true, false, new[] { "AVS", "KAS" }, BasesInstructionSet.Test, "mirror"),
                null,
                "SERIAL-1");
            var result = new UpdateResult(UpdateResultCode.LicenseViolation);
            service.Setup(s => s.Update(arguments)).Returns(result);
            service.Setup(s => s.GetProgressPercentage()).Returns(42);
            var decorator = new LoggingUpdateServiceDecorator(service.Object, _logger.Object, _resources);

            // The decorator returns the inner result instance itself and forwards progress,
            // cancel, statistics and unpack calls unchanged.
            Assert.Same(result, decorator.Update(arguments));
            Assert.Equal(42, decorator.GetProgressPercentage());
            decorator.CancelUpdate();
            decorator.SendStatistics(true);
            decorator.UnpackUpdate();

            service.Verify(s => s.CancelUpdate(), Times.Once);
            service.Verify(s => s.SendStatistics(true), Times.Once);
            service.Verify(s => s.UnpackUpdate(), Times.Once);
            _logger.Verify(l => l.WriteError("Update failed: LicenseViolation. Update parameters: source: vendor update servers; components: AVS, KAS."), Times.Once);
            // A licence violation produces exactly one error line, giving the result code, the
            // source and the components, and nothing else is logged.
            _logger.VerifyNoOtherCalls();
        }

        [Theory]
        [InlineData(UpdateResultCode.Success)]
        [InlineData(UpdateResultCode.BasesAreUpToDate)]
        [InlineData(UpdateResultCode.Cancel)]
        public void UpdateLogging_DoesNotLogSuccessUpToDateOrCancel(UpdateResultCode resultCode)
        {
            // Null arguments are passed in, and these result codes lead to no logger call at all.
            var service = Mock.Of<IUpdateService>(s => s.Update(It.IsAny<UpdateServiceArguments>()) == new UpdateResult(resultCode));

            new LoggingUpdateServiceDecorator(service, _logger.Object, _resources).Update(null);

            _logger.VerifyNoOtherCalls();
        }

        [Fact]
        public void NotifyOutdated_WritesTheLogsMailsTheRecipientsAndTellsKsc()
        {
            EmailMessage email = null;
            _emailSender.Setup(s => s.SendEmail(It.IsAny<EmailMessage>())).Callback<EmailMessage>(message => email = message);

            // The additional addresses mix semicolons, commas and blank entries. Expected
            // recipients are trimmed, blanks are dropped, and the administrator address is
            // appended last.
            CreateNotifier(true, "one@example.com; two@example.com, ,", true).NotifyOutdated("body", "subject", "outdated", EventSeverity.Warning);

            // The event log entry uses the source and the outdated event id that CreateNotifier
            // passes in.
            _eventLog.Verify(l => l.Write("outdated", EventSeverity.Warning, "Updater", 1001), Times.Once);
            Assert.Equal(new[] { "one@example.com", "two@example.com", "admin@example.com" }, email.ToRecipients);
            Assert.Equal(("subject", "body", EmailMessageBodyType.PlainText), (email.Subject, email.Body, email.BodyType));
            VerifyComponentLogAndKsc("BasesOutdated", "outdated");
        }

        /// <summary>
        /// No email is sent when the additional addresses are disabled and the administrator is
        /// off, or when they are enabled but the list holds only separators and spaces.
        /// </summary>
        [Theory]
        [InlineData(false, "one@example.com", false)]
        [InlineData(true, " ; ,", false)]
        public void NotifyOutdated_WithoutRecipients_SendsNoEmail(bool toAdditional, string additionalAddresses, bool toAdministrator)
        {
            CreateNotifier(toAdditional, additionalAddresses, toAdministrator).NotifyOutdated("body", "subject", "outdated", EventSeverity.Warning);

            _emailSender.VerifyNoOtherCalls();
        }

        [Fact]
        public void NotifyUpToDate_WritesTheLogsAndTellsKscWithoutEmail()
        {
            // An up-to-date notice uses Success severity and the up-to-date event id, and sends no
            // email even though recipients are configured.
            CreateNotifier(true, "one@example.com", true).NotifyUpToDate("up to date");

            _eventLog.Verify(l => l.Write("up to date", EventSeverity.Success, "Updater", 1002), Times.Once);
            VerifyComponentLogAndKsc("BasesUpToDate", "up to date");
            _emailSender.VerifyNoOtherCalls();
        }

        [Theory]
        [InlineData(true, "Anti-Spam")]
        [InlineData(false, "Anti-Virus")]
        public void MessagesProviders_GiveTheProductStringsWithTheIssueDateAndThisHost(bool antispam, string title)
        {
            // The two providers differ only in the product title. The host name comes from Dns,
            // and the date string is inserted unchanged.
            IBasesStatusNotificationMessagesProvider provider = antispam
                ? new AntispamBasesStatusNotificationMessagesProvider(_resources)
                : new AntivirusBasesStatusNotificationMessagesProvider(_resources);
            var host = Dns.GetHostName();

            Assert.Equal($"{title} databases are outdated. Databases issue date: 10.12.2026.", provider.GetBasesOutdated("10.12.2026"));
            Assert.Equal($"{title} databases are up to date. Databases issue date: 10.12.2026.", provider.GetBasesUpToDate("10.12.2026"));
            Assert.Equal($"{title} databases are outdated on {host}", provider.GetBasesOutdatedEmailSubject());
            Assert.Equal($"{title} databases on server {host} are outdated. Databases issue date: 10.12.2026.", provider.GetBasesOutdatedEmailBody("10.12.2026"));
        }

        [Fact]
        public void OutdatedEntities_GiveTheBasesTypeIssueDateAndWholeDaysOutdated()
        {
            var issueDate = new DateTime(2026, 12, 1, 8, 30, 0);

            // Eighty hours outdated gives "3": whole days, since 80 / 24 = 3.33 is cut down to 3.
            // The issue date is formatted with the "g" pattern.
            var entities = new BasesOutdatedEntityProvider("Anti-Spam", issueDate, TimeSpan.FromHours(80), _resources).GetEntities();

            Assert.Equal(
                new Dictionary<string, string> { { "BASES_TYPE", "Anti-Spam" }, { "BASES_ISSUE_DATE", issueDate.ToString("g") }, { "OUTDATED", "3" } },
                entities);
        }

        private BasesStatusNotifier CreateNotifier(bool toAdditional, string additionalAddresses, bool toAdministrator)
        {
            // The two event ids are the event log ids for outdated and up-to-date notices, and the
            // two Ksc settings give the matching Ksc event types.
            var parameters = new BasesStatusNotifierParameters(
                _emailSender.Object, _notificationLogger.Object, NotificationEvents.EmailNotification, NotificationEvents.EventLogNotification,
                _eventLog.Object, _ksc.Object, new KscEventSettings("BasesOutdated"), new KscEventSettings("BasesUpToDate"), 1001, 1002);
            var eventsSettings = Mock.Of<ICommonSystemEventsNotificationsSettings>(s =>
                s.DoSendToAdditionalAddresses == toAdditional && s.AdditionalAddresses == additionalAddresses && s.DoSendToAdministrator == toAdministrator);
            return new BasesStatusNotifier(parameters)
            {
                NotificationListSubset = Mock.Of<INotificationListSubset5>(n => n.BasesNotificationsSettings == eventsSettings),
                EmailSendingSettingsSubset = Mock.Of<IEmailSendingSettingsSubset>(e => e.AdministratorEmailAddress == "admin@example.com"),
            };
        }

        /// <summary>
        /// Each notification writes both component log events once and sends one Ksc event carrying
        /// the given type and description.
        /// </summary>
        private void VerifyComponentLogAndKsc(string kscEventType, string description)
        {
            _notificationLogger.Verify(l => l.Write(NotificationEvents.EventLogNotification), Times.Once);
            _notificationLogger.Verify(l => l.Write(NotificationEvents.EmailNotification), Times.Once);
            _ksc.Verify(k => k.NotifyEvent(It.Is<KscEvent>(e => e.EventType == kscEventType && e.Description == description)), Times.Once);
        }
    }
}
