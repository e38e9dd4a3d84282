/*
 * Tests the bases distribution (mirror) feature against mocked services and a frozen clock.
 * Schedule providers turn a run period into a next run time. A retranslation controller runs
 * updates and saves their status, and a settings applier reacts to changed distribution settings.
 * The constructor wires shared mocks: every Update call is recorded into a list and answered with
 * a result code that each test can change before running, and the status subset keeps property
 * writes so saved values can be read back. One test runs a real HTTP retranslator over temporary
 * files on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Updates;
using Enterprise.Common;
using Enterprise.Common.Licensing;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scheduling;
using Enterprise.Scheduling.Remote;
using Enterprise.UpdaterFacade;
using Enterprise.UpdaterFacade.UpdaterServices;
using Enterprise.UpdaterPDK.Interfaces;
using Moq;
using Updater.BusinessRules.SecurityForExchange.Antivirus;
using Updater.BusinessRules.SecurityForExchange.BasesDistribution;
using Xunit;

namespace Security.Tests
{
    public class BasesDistributionTests
    {
        /// <summary>
        /// The mocked clock returns this instant, and schedule and status assertions compare
        /// against offsets from it.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 12, 11, 10, 0, 0, DateTimeKind.Utc);

        private readonly Mock<IBasesRetranslator> _retranslator = new Mock<IBasesRetranslator>();
        private readonly Mock<ICurrentTimeProvider> _time = new Mock<ICurrentTimeProvider>();
        private readonly Mock<IUpdateService> _updateService = new Mock<IUpdateService>();
        private readonly Mock<IConfigurationManager> _configuration = new Mock<IConfigurationManager>();
        private readonly Mock<IBasesInformationService> _basesInformation = new Mock<IBasesInformationService>();
        private readonly Mock<ILicensingStatusProvider> _licensing = new Mock<ILicensingStatusProvider>();
        private readonly Mock<IComponentLogger> _logger = new Mock<IComponentLogger>();
        /// <summary>
        /// SetupAllProperties makes the mock store written values, so AssertStatusSaved can read
        /// back what the controller set on the instance that Load returned.
        /// </summary>
        private readonly Mock<IBasesDistributionUpdateStatusSubset> _status = new Mock<IBasesDistributionUpdateStatusSubset>().SetupAllProperties();
        /// <summary>
        /// Arguments of each Update call are appended in call order, so tests can check how many
        /// update runs happened and with which components and source.
        /// </summary>
        private readonly List<UpdateServiceArguments> _updates = new List<UpdateServiceArguments>();
        /// <summary>
        /// The Returns lambda reads this field at each Update call, not at setup time, so changing
        /// it between Execute calls changes only the later runs.
        /// </summary>
        private UpdateResultCode _resultCode = UpdateResultCode.FinishedSuccessfully;

        public BasesDistributionTests()
        {
            _time.Setup(t => t.GetCurrentUtcTime()).Returns(Now);
            _configuration.Setup(c => c.Load<IBasesDistributionUpdateStatusSubset>()).Returns(_status.Object);
            _updateService.Setup(u => u.Update(It.IsAny<UpdateServiceArguments>()))
                .Callback<UpdateServiceArguments>(_updates.Add)
                .Returns(() => new UpdateResult(_resultCode));
            // Updates are licensed by default, and the refusal test reconfigures the licence
            // before it runs.
            SetLicence(isUpdateAllowed: true);
        }

        [Fact]
        public void AntivirusScheduleProvider_SchedulesTheUpdateTaskByItsPeriod()
        {
            // The next run is the current time plus the period: with the clock at Now and a
            // two-hour period, the single entry is Now plus two hours, keyed by UpdaterId.
            var provider = new AntivirusUpdaterScheduleProvider(_time.Object) { UpdaterId = "AntivirusUpdate" };

            provider.AntivirusUpdaterTaskSubset = Mock.Of<IAntivirusUpdaterTaskSubset2>(s => s.IsPeriodicRunEnabled && s.RunPeriod == TimeSpan.FromHours(2));

            Assert.Equal(new[] { ("AntivirusUpdate", Now.AddHours(2)) }, provider.GetNextRunTimes());
        }

        [Fact]
        public void MirrorScheduleProvider_SchedulesThePeriodicRunAndNoneWhenItIsOff()
        {
            var provider = new BasesDistributionUpdaterScheduleProvider(_time.Object) { UpdaterId = "MirrorUpdate" };

            provider.BasesDistributionSettings = Mock.Of<IBasesDistributionSettings>(s => s.IsPeriodicRunEnabled && s.RunPeriod == TimeSpan.FromMinutes(30));
            Assert.Equal(new[] { ("MirrorUpdate", Now.AddMinutes(30)) }, provider.GetNextRunTimes());

            // When the periodic run is off, the provider returns no entries at all.
            provider.BasesDistributionSettings = Mock.Of<IBasesDistributionSettings>(s => !s.IsPeriodicRunEnabled);
            Assert.Empty(provider.GetNextRunTimes());
        }

        [Fact]
        public void Execute_UpdatesTheMirrorFromTheSettingsSourceSavesTheStatusAndFetches()
        {
            var issueDate = new DateTime(2026, 12, 10, 22, 0, 0);
            // The issue date is returned only when it is queried with exactly the AVS and KAS
            // components, so the IssueDate assertion also shows which component group the date is
            // read for.
            _basesInformation.Setup(b => b.GetUpdateDate(It.Is<BasesParametersWithInstructionSet>(p => p.Components.SequenceEqual(new[] { "AVS", "KAS" }))))
                .Returns(issueDate);
            var controller = CreateController(UpdateSourceUsagePolicy.UserSpecifiedSource);
            // Clearing the recorded calls after setup makes the Fetch count below cover only the
            // Execute call.
            _retranslator.Invocations.Clear();

            controller.Execute(TaskStartReason.OnDemand);

            var arguments = Assert.Single(_updates);
            Assert.Equal("http://user-source/bases", arguments.UpdateSource.Address);
            Assert.Equal(new[] { "AVS", "KAS" }, arguments.BasesParameters.Components);
            Assert.Equal("SERIAL-1", arguments.LicenseSerialNumber);
            AssertStatusSaved(UpdateResultCode.FinishedSuccessfully, LastUpdateState.Success);
            Assert.Equal(issueDate, _status.Object.IssueDate);
            _retranslator.Verify(r => r.Fetch(), Times.Once);
        }

        /// <summary>
        /// Cases: the vendor policy with an empty user source gives a null vendor address;
        /// distributed storage puts the storage host into the resolver pattern; a non-empty user
        /// source overrides even the vendor policy.
        /// </summary>
        [Theory]
        [InlineData(UpdateSourceUsagePolicy.VendorUpdateServers, "", null)]
        [InlineData(UpdateSourceUsagePolicy.DistributedStorage, "", "http://storage-host:8731/bases")]
        [InlineData(UpdateSourceUsagePolicy.VendorUpdateServers, "http://override/bases", "http://override/bases")]
        public void Execute_TakesTheSourceOfThePolicyUnlessTheUserSourceOverridesIt(UpdateSourceUsagePolicy policy, string userSourceUri, string expectedAddress)
        {
            var controller = CreateController(policy);
            // Set after construction, this replaces the user source that Settings supplied.
            controller.UserSourceUri = userSourceUri;

            controller.Execute(TaskStartReason.OnDemand);

            var source = Assert.Single(_updates).UpdateSource;
            Assert.Equal(expectedAddress, source.Address);
            // The address is expected to be null exactly when the source is the vendor one.
            Assert.Equal(expectedAddress == null, source.IsVendorSource);
        }

        [Fact]
        public void Execute_WhenTheLicenceRefusesUpdates_LogsAWarningAndSavesTheViolation()
        {
            // When the licence forbids updates, no update may start, one warning is logged, and
            // the status is saved as a licence violation in the Error state.
            SetLicence(isUpdateAllowed: false);
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers);

            controller.Execute(TaskStartReason.OnDemand);

            Assert.Empty(_updates);
            _logger.Verify(l => l.Write(EventSeverity.Warning, It.IsAny<string>()), Times.Once);
            AssertStatusSaved(UpdateResultCode.LicenseViolation, LastUpdateState.Error);
        }

        [Fact]
        public void Execute_WhenNotABasesDistributor_DoesNothing()
        {
            // With IsBasesDistributor false, Execute neither updates nor saves any status.
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers, isBasesDistributor: false);

            controller.Execute(TaskStartReason.OnDemand);

            Assert.Empty(_updates);
            _configuration.Verify(c => c.Save(It.IsAny<IBasesDistributionUpdateStatusSubset>()), Times.Never);
        }

        /// <summary>
        /// A not-started result maps to UpdateIsNotPossible and a cancel maps to Error. In both
        /// cases the issue date is not read and nothing is fetched for retranslation.
        /// </summary>
        [Theory]
        [InlineData(UpdateResultCode.NotStartedWithPossibleCause, LastUpdateState.UpdateIsNotPossible)]
        [InlineData(UpdateResultCode.Cancel, LastUpdateState.Error)]
        public void Execute_WhenTheUpdateFails_SavesItsStatusAndFetchesNothing(UpdateResultCode resultCode, LastUpdateState expectedState)
        {
            _resultCode = resultCode;
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers);
            _retranslator.Invocations.Clear();

            controller.Execute(TaskStartReason.OnDemand);

            AssertStatusSaved(resultCode, expectedState);
            _basesInformation.Verify(b => b.GetUpdateDate(It.IsAny<BasesParametersWithInstructionSet>()), Times.Never);
            _retranslator.Verify(r => r.Fetch(), Times.Never);
        }

        [Fact]
        public void Execute_AfterASuccessfulUpdate_LeavesOutComponentsWithinTheirMinimalInterval()
        {
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers);

            controller.Execute(TaskStartReason.OnDemand);
            // From here on the runs are cancelled, so only the first run is a successful update.
            _resultCode = UpdateResultCode.Cancel;
            _time.Setup(t => t.GetCurrentUtcTime()).Returns(Now.AddMinutes(30));
            controller.Execute(TaskStartReason.OnDemand);
            _time.Setup(t => t.GetCurrentUtcTime()).Returns(Now.AddMinutes(40));
            controller.Execute(TaskStartReason.OnDemand);

            // The run at Now uses the AVS,KAS group. At 30 minutes that group is still within its
            // one-hour interval since the success, so only KAS is updated. At 40 minutes, after
            // the cancelled run, the AVS,KAS group is chosen again.
            Assert.Equal(
                new[] { "AVS,KAS", "KAS", "AVS,KAS" },
                _updates.Select(u => string.Join(",", u.BasesParameters.Components)));
        }

        [Fact]
        public void TryAbortCancelsTheUpdate_AndProgressIsReportedOnlyWhileItRuns()
        {
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers);
            _updateService.Setup(u => u.GetProgressPercentage()).Returns(42);
            int? progressDuringUpdate = null;
            // This setup replaces the constructor's, so _updates stays empty and the result is
            // fixed. The callback samples progress while the update is running.
            _updateService.Setup(u => u.Update(It.IsAny<UpdateServiceArguments>()))
                .Callback(() => progressDuringUpdate = ((ProgressInfo)controller.ReportProgress()).Percentage)
                .Returns(new UpdateResult(UpdateResultCode.FinishedSuccessfully));

            controller.Execute(TaskStartReason.OnDemand);
            controller.TryAbort();

            Assert.Equal(42, progressDuringUpdate);
            // After Execute returns, progress reads 0 rather than the service's 42.
            Assert.Equal(0, ((ProgressInfo)controller.ReportProgress()).Percentage);
            // TryAbort called after the run still forwards exactly one CancelUpdate to the
            // service.
            _updateService.Verify(u => u.CancelUpdate(), Times.Once);
        }

        [Fact]
        public void ApplyingDistributionSettings_StartsAndStopsRetranslationAndRunsTheMirrorTaskOnChange()
        {
            var taskOperator = new Mock<ITaskOperator>();
            // Passing null skips assigning settings, so the applier's first assignment is the
            // first change the controller sees.
            var controller = CreateController(UpdateSourceUsagePolicy.VendorUpdateServers, isBasesDistributor: null);
            var applier = new BasesDistributionSettingsApplier(controller, new MirrorUpdateStarterOnConfigurationChange(taskOperator.Object));

            applier.BasesDistributionSettings = Settings(UpdateSourceUsagePolicy.VendorUpdateServers, true);
            // Assigning equal settings a second time triggers no second fetch and no second task
            // run.
            applier.BasesDistributionSettings = Settings(UpdateSourceUsagePolicy.VendorUpdateServers, true);
            _retranslator.Verify(r => r.Fetch(), Times.Once);
            taskOperator.Verify(t => t.Run(TaskStartReason.OnDemand), Times.Once);

            // Turning distribution off stops retranslation and counts as a change, so the mirror
            // task runs again.
            applier.BasesDistributionSettings = Settings(UpdateSourceUsagePolicy.VendorUpdateServers, false);
            _retranslator.Verify(r => r.Stop(), Times.Once);
            taskOperator.Verify(t => t.Run(TaskStartReason.OnDemand), Times.Exactly(2));
        }

        [Fact]
        public async Task Retranslator_ServesTheFetchedMirrorFilesOverHttpUntilStopped()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The mirror folder holds a nested file and a top-level file, and the test expects
            // both to be served over HTTP by their relative paths.
            var mirror = Path.Combine(folder, "mirror") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(mirror, "av"));
            File.WriteAllText(Path.Combine(mirror, "av", "daily.kdc"), "antivirus bases");
            File.WriteAllText(Path.Combine(mirror, "spam.dat"), "antispam bases");
            var jobs = new Mock<IJobExecuter>();
            // The job executer runs each added job inline, so the fetch work is done before Fetch
            // returns.
            jobs.Setup(j => j.Add(It.IsAny<Action>())).Callback<Action>(job => job());
            var logger = new Mock<IComponentLogger<BasesDistributionEvents>>();
            var port = FreePort();
            // The resolver pattern fills the host into {0} and uses the free port, so requests go
            // to localhost at that port under /bases/.
            var retranslator = new BasesRetranslator(jobs.Object, mirror, folder, new DistributedSourceAddressResolver("http://{0}:" + port + "/bases"), logger.Object);
            using var http = new HttpClient();
            var address = $"http://localhost:{port}/bases/";

            retranslator.Fetch();

            // Only the first request retries, because the listener may not be up yet; later
            // requests use the plain client.
            Assert.Equal("antivirus bases", await (await GetAsync(http, address + "av/daily.kdc")).Content.ReadAsStringAsync());
            Assert.Equal("antispam bases", await http.GetStringAsync(address + "spam.dat"));
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(address + "unknown.dat")).StatusCode);
            logger.Verify(l => l.Write(BasesDistributionEvents.BasesFetchedForRetranslation), Times.Once);

            retranslator.Stop();
            // After Stop the server still answers but no longer serves the files, which now give
            // NotFound.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(address + "spam.dat")).StatusCode);

            retranslator.Dispose();
            // After Dispose nothing listens on the port, so the request itself fails.
            await Assert.ThrowsAsync<HttpRequestException>(() => http.GetAsync(address + "spam.dat"));
        }

        /// <summary>
        /// Builds the controller with two component groups: AVS plus KAS with a one-hour minimal
        /// interval, and KAS alone with no interval given. The guard runs each action inline, so
        /// guarded work completes within the calling method. Settings are assigned only when
        /// isBasesDistributor has a value.
        /// </summary>
        private BasesRetranslationController CreateController(UpdateSourceUsagePolicy policy, bool? isBasesDistributor = true)
        {
            var guard = new Mock<IGuard>();
            guard.Setup(g => g.ExecuteGuarded(It.IsAny<Action>())).Callback<Action>(action => action());
            var controller = new BasesRetranslationController(
                _retranslator.Object,
                _time.Object,
                new[]
                {
                    new ComponentsRetranslationConfiguration(new[] { "AVS", "KAS" }, TimeSpan.FromHours(1)),
                    new ComponentsRetranslationConfiguration(new[] { "KAS" }),
                },
                _updateService.Object,
                "mirror",
                "bases",
                guard.Object,
                _configuration.Object,
                _basesInformation.Object,
                new DistributedSourceAddressResolver("http://{0}:8731/bases"),
                _licensing.Object,
                Mock.Of<ILicensingKeyDataProvider>(k => k.GetLicensingKeySerialNumber() == "SERIAL-1"),
                _logger.Object);
            if (isBasesDistributor.HasValue)
                controller.BasesDistributionSettings = Settings(policy, isBasesDistributor.Value);
            return controller;
        }

        /// <summary>
        /// The user source and the storage host are fixed, so the policy alone decides which of
        /// them the controller uses.
        /// </summary>
        private static IBasesDistributionSettings Settings(UpdateSourceUsagePolicy policy, bool isBasesDistributor)
            => Mock.Of<IBasesDistributionSettings>(s => s.IsBasesDistributor == isBasesDistributor
                && s.UpdateSource == policy
                && s.UserSpecifiedSource == "http://user-source/bases"
                && s.DistributedStorageSource == "storage-host");

        private void SetLicence(bool isUpdateAllowed)
            => _licensing.Setup(l => l.GetLicensingStatusInfo()).Returns(Mock.Of<ILicensingStatusInfo>(i => i.IsUpdateAllowed == isUpdateAllowed));

        /// <summary>
        /// Checks that Save was called once with the same status instance, stamped with the clock's
        /// time and carrying the expected result code and state.
        /// </summary>
        private void AssertStatusSaved(UpdateResultCode resultCode, LastUpdateState state)
        {
            _configuration.Verify(c => c.Save(_status.Object), Times.Once);
            Assert.Equal(Now, _status.Object.DateOfLastUpdate);
            Assert.Equal(resultCode, _status.Object.ResultCode);
            Assert.Equal(state, _status.Object.Status);
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused loopback port. The listener is stopped at
            // once so the retranslator can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The retranslator starts its listener on a thread of its own: the first request may come before it listens.
        private static async Task<HttpResponseMessage> GetAsync(HttpClient http, string address)
        {
            // The loop makes up to 50 attempts, 100 ms apart, and the exception filter lets the
            // 50th failure propagate to the test.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await http.GetAsync(address);
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    await Task.Delay(100);
                }
            }
        }
    }
}
