/*
 * Checks that the antispam engine and its bases work by scanning a short fixed text message.
 * ScanTestMessageForSpam writes the message as UTF-8 into a new object-store object. It then
 * builds a fresh scanner configuration with cloud, DNS, GSG and SPF use turned off, and scans the
 * object by its Id with a fixed local envelope and the configured timeout. PerformBasesSmokeTest
 * turns a timed-out or Critical result into BadEngineStatusException. AntispamScannerChecker
 * instead reads the raw result from ScanTestMessageForSpam.
 */
using System;
using System.IO;
using System.Text;
using BusinessRules.Antispam;
using Enterprise.Common.Scanning;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antispam;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Exchange.Scanning.Antispam.Interfaces;

namespace Updater.BusinessRules.SecurityForExchange
{
    public class AntispamScannerBasesSmokeTester : IAntispamScannerSmokeTester, IBasesSmokeTester
    {
        public AntispamScannerBasesSmokeTester(IAntispamScanner antispamScanner, IAntispamConfigurationProvider antispamConfigurationProvider, TimeSpan smokeTestTimeout, IObjectStore objectStore)
        {
            _antispamScanner = antispamScanner;
            _antispamConfigurationProvider = antispamConfigurationProvider;
            _smokeTestTimeout = smokeTestTimeout;
            _objectStore = objectStore;
        }

        public void PerformBasesSmokeTest()
        {
            AntispamScanResult scanResult = ScanTestMessageForSpam();
            // Only a timeout or a Critical engine status fails the test; any other status passes.
            if (scanResult.IsScanTimedOut || scanResult.EngineResult.Status == ScanResultState.Critical)
                throw new BadEngineStatusException();
        }

        public AntispamScanResult ScanTestMessageForSpam()
        {
            AntispamScanResult scanResult;
            using (var messageStream = new MemoryStream(Encoding.UTF8.GetBytes(TestMessage)))
            using (var temporaryObjectStream = _objectStore.CreateObject())
            {
                // The scanner takes an object-store Id, not a stream, so the message must be in
                // the object before Scan runs. Both streams are disposed only after the scan
                // returns, because Scan is called inside both using blocks.
                messageStream.CopyTo(temporaryObjectStream.Stream);

                var kasConfiguration = _antispamConfigurationProvider.CreateKasConfiguration();
                // Each call builds a new configuration, so switching off these lookups does not
                // touch any shared settings.
                DisableExternalServicesUse(kasConfiguration);

                // The result is kept in a local variable so it can be returned after both using
                // blocks have disposed their streams.
                scanResult = _antispamScanner.Scan(
                    temporaryObjectStream.Id,
                    new Envelope("127.0.0.1", "test", "test", "test@test.com", new[] { "test@test.net" }),
                    AntispamScanSettings.CreateWithoutMimePartExtractingSettings(kasConfiguration, _antispamConfigurationProvider.CreateFilterOptions(), _smokeTestTimeout), "test");
            }

            return scanResult;
        }

        /// <summary>
        /// Changes the passed configuration object in place. It sets four flags and returns
        /// nothing.
        /// </summary>
        private static void DisableExternalServicesUse(KasConfiguration kasConfiguration)
        {
            kasConfiguration.UseCloud = false;
            kasConfiguration.UseDns = false;
            kasConfiguration.UseGsg = false;
            kasConfiguration.UseSpf = false;
        }

        private readonly IAntispamConfigurationProvider _antispamConfigurationProvider;
        private readonly TimeSpan _smokeTestTimeout;
        private const string TestMessage = "Test antispam scanning message";
        private readonly IAntispamScanner _antispamScanner;
        private readonly IObjectStore _objectStore;
    }
}
