/*
 * Unit tests for the antispam bases smoke tester, the antispam and antiphishing diagnostics
 * checkers and the antispam bases compiler, with Moq mocks standing for the scanner, object store,
 * configuration provider and logger. The constructor builds one smoke tester over a mocked object
 * store whose stored object is backed by the MemoryStream field, so a test can read back what was
 * written into it. Each test first fixes the scanner's answer through ScanResult, then runs the
 * code under test and checks either its return value, its exception or the diagnostics subset that
 * Check fills in.
 */
using System;
using System.IO;
using System.Text;
using BusinessRules.Antispam;
using Common.Configuration.Diagnostics;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scanning;
using Enterprise.Common.Services;
using Enterprise.Common.Utilities;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antispam;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Exchange.Scanning.Antispam.Interfaces;
using Moq;
using Updater.BusinessRules.SecurityForExchange;
using Xunit;

namespace Security.Tests
{
    public class AntispamTests
    {
        /// <summary>
        /// One message is expected for three outcomes: a Critical engine status, a scanner that
        /// throws, and an antiphishing engine that is not in normal mode.
        /// </summary>
        private const string ScanningError = "An error occurred when scanning the test message for spam.";
        /// <summary>
        /// The smoke tester gets this value in its constructor, and the test at 1000 expects it
        /// unchanged in the scan settings' Timeout.
        /// </summary>
        private static readonly TimeSpan SmokeTestTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The tests compare expected messages as literal English text, so they depend on the
        /// product's resource strings as read through this provider.
        /// </summary>
        private readonly IResourceProvider _resources = new ResourceManagerResourceProvider(ProductStrings.ResourceManager);
        private readonly Mock<IAntispamScanner> _scanner = new Mock<IAntispamScanner>();
        private readonly Mock<IComponentLogger> _logger = new Mock<IComponentLogger>();
        private readonly MemoryStream _storedObject = new MemoryStream();
        /// <summary>
        /// All four flags start true so that the assertion at 1002 can show the smoke test switched
        /// every one of them off on this same instance.
        /// </summary>
        private readonly KasConfiguration _kasConfiguration = new KasConfiguration { UseCloud = true, UseDns = true, UseGsg = true, UseSpf = true };
        private readonly AntispamFilterOptions _filterOptions = new AntispamFilterOptions();
        private readonly AntispamScannerBasesSmokeTester _smokeTester;

        public AntispamTests()
        {
            var objectStore = new Mock<IObjectStore>();
            // Every CreateObject call returns a stored object with id "object-7" whose stream is
            // _storedObject; the scan verification expects that id.
            objectStore.Setup(s => s.CreateObject()).Returns(Mock.Of<IStoredObject>(o => o.Id == (object)"object-7" && o.Stream == _storedObject));
            var configurationProvider = Mock.Of<IAntispamConfigurationProvider>(p => p.CreateKasConfiguration() == _kasConfiguration && p.CreateFilterOptions() == _filterOptions);
            _smokeTester = new AntispamScannerBasesSmokeTester(_scanner.Object, configurationProvider, SmokeTestTimeout, objectStore.Object);
        }

        [Fact]
        public void SmokeTest_ScansTheTestMessageInANewStoredObjectWithoutOutsideServices()
        {
            var result = ScanResult(false, ScanResultState.Clean);

            // Assert.Same checks that the scanner's own result object is handed back, not a copy
            // or a new one.
            Assert.Same(result, _smokeTester.ScanTestMessageForSpam());

            // The stream holds exactly the test message, in UTF-8, after the scan.
            Assert.Equal("Test antispam scanning message", Encoding.UTF8.GetString(_storedObject.ToArray()));
            // The settings must carry the very KAS configuration and filter options instances from
            // the provider, plus the 20-second timeout, and the description passed to Scan must be
            // "test".
            _scanner.Verify(s => s.Scan("object-7", It.IsAny<Envelope>(), It.Is<AntispamScanSettings>(settings =>
                settings.KasConfiguration == _kasConfiguration && settings.FilterOptions == _filterOptions && settings.Timeout == SmokeTestTimeout), "test"));
            Assert.False(_kasConfiguration.UseCloud || _kasConfiguration.UseDns || _kasConfiguration.UseGsg || _kasConfiguration.UseSpf);
        }

        /// <summary>
        /// Only a scan that is neither timed out nor Critical passes; a timeout fails even when the
        /// status is Clean.
        /// </summary>
        [Theory]
        [InlineData(false, ScanResultState.Clean, false)]
        [InlineData(true, ScanResultState.Clean, true)]
        [InlineData(false, ScanResultState.Critical, true)]
        public void BasesSmokeTest_FailsOnATimedOutScanOrACriticalEngine(bool isScanTimedOut, ScanResultState status, bool fails)
        {
            ScanResult(isScanTimedOut, status);

            var exception = Record.Exception(() => _smokeTester.PerformBasesSmokeTest());

            Assert.Equal(fails, exception is BadEngineStatusException);
            // Together with the line above this requires a BadEngineStatusException when failing
            // and no exception at all otherwise; any other exception type would fail the test.
            Assert.True(fails || exception == null);
        }

        /// <summary>
        /// A timed-out scan gets its own message even with a Clean status, and a Critical status
        /// gives the scanning error; an empty message stands for success.
        /// </summary>
        [Theory]
        [InlineData(false, ScanResultState.Clean, "")]
        [InlineData(false, ScanResultState.Critical, ScanningError)]
        [InlineData(true, ScanResultState.Clean, "Scanning the test message for spam timed out.")]
        public void AntispamChecker_ReportsTheTestScansOutcome(bool isScanTimedOut, ScanResultState status, string expectedMessage)
        {
            ScanResult(isScanTimedOut, status);

            var diagnostics = Check(new AntispamScannerChecker(() => _smokeTester, _resources, _logger.Object, Mock.Of<IFallbackStatusProvider>()));

            Assert.Equal(expectedMessage, diagnostics.ErrorMessage);
            // The module counts as working exactly when no error message is set, so the
            // empty-string row expects true.
            Assert.Equal(expectedMessage == "", diagnostics.IsModuleWorkingCorrectly);
        }

        [Fact]
        public void AntispamChecker_WhenTheSmokeTesterThrows_LogsTheExceptionAndReportsAScanningError()
        {
            var failure = new IOException("engine is gone");
            // This setup replaces the constructor-free default, so every Scan call throws; the
            // checker is expected to catch it, log the exception object once and report the
            // scanning error.
            _scanner.Setup(s => s.Scan(It.IsAny<object>(), It.IsAny<Envelope>(), It.IsAny<AntispamScanSettings>(), It.IsAny<string>())).Throws(failure);

            var diagnostics = Check(new AntispamScannerChecker(() => _smokeTester, _resources, _logger.Object, Mock.Of<IFallbackStatusProvider>()));

            Assert.False(diagnostics.IsModuleWorkingCorrectly);
            Assert.Equal(ScanningError, diagnostics.ErrorMessage);
            _logger.Verify(l => l.WriteError(failure), Times.Once);
        }

        [Fact]
        public void AntispamChecker_InFallbackMode_ReportsTheFallbackMessageWithoutScanning()
        {
            // Mock.Of with a bare boolean call makes IsInFallbackMode return true;
            // FillDiagnosticsData then writes the fallback message and returns before any
            // scanner-specific check, which VerifyNoOtherCalls confirms.
            var diagnostics = Check(new AntispamScannerChecker(() => _smokeTester, _resources, _logger.Object, Mock.Of<IFallbackStatusProvider>(f => f.IsInFallbackMode())));

            Assert.False(diagnostics.IsModuleWorkingCorrectly);
            Assert.Equal("Anti-Spam is running in fallback mode.", diagnostics.ErrorMessage);
            _scanner.VerifyNoOtherCalls();
        }

        [Theory]
        [InlineData(true, "")]
        [InlineData(false, ScanningError)]
        public void AntiphishingChecker_ReportsTheEngineMode(bool isInNormalMode, string expectedMessage)
        {
            // The engine mock answers CheckEngineIsInNormalMode with the row's value; true expects
            // an empty message and a working module.
            var engine = Mock.Of<IEngineStatusProvider>(e => e.CheckEngineIsInNormalMode() == isInNormalMode);

            var diagnostics = Check(new AntiphishingScannerChecker(engine, _resources, _logger.Object, Mock.Of<IFallbackStatusProvider>()));

            Assert.Equal(isInNormalMode, diagnostics.IsModuleWorkingCorrectly);
            Assert.Equal(expectedMessage, diagnostics.ErrorMessage);
        }

        [Fact]
        public void Compiler_CompilesTheSourceIntoTheDestinationsOutputFile()
        {
            var compiledBases = new TemporaryDirectory("compiled");
            var compiler = new Mock<IAntispamDataBaseCompiler>();
            // The setup only matches the destination joined with the file name given to the
            // compiler's constructor; any other path makes the loose mock return null, so
            // Assert.Same below would fail.
            compiler.Setup(c => c.CompileDataBase("source", Path.Combine("destination", "spam.dat"))).Returns(compiledBases);

            Assert.Same(compiledBases, new AntispamCompiler(compiler.Object, "spam.dat").CompileBases("source", "destination"));
        }

        /// <summary>
        /// Matches any arguments, and a later setup of Scan in the same test overrides it; the
        /// result is returned so a test can check that the same object comes back.
        /// </summary>
        private AntispamScanResult ScanResult(bool isScanTimedOut, ScanResultState status)
        {
            var result = new AntispamScanResult { IsScanTimedOut = isScanTimedOut, EngineResult = new EngineResult { Status = status } };
            _scanner.Setup(s => s.Scan(It.IsAny<object>(), It.IsAny<Envelope>(), It.IsAny<AntispamScanSettings>(), It.IsAny<string>())).Returns(result);
            return result;
        }

        private static IModuleDiagnosticsSubset Check(Configuration.SecurityForExchange.Diagnostics.FallbackingScannerModuleCheckerBase checker)
        {
            // SetupAllProperties makes the mock keep whatever values the checker assigns, so the
            // test can read them back afterwards.
            var diagnostics = new Mock<IModuleDiagnosticsSubset>().SetupAllProperties().Object;
            checker.FillDiagnosticsData(diagnostics);
            return diagnostics;
        }
    }
}
