/*
 * Reports antispam module health for diagnostics by actually scanning a test message. On each
 * fill, the factory delegate supplies a smoke tester and its ScanTestMessageForSpam result is
 * turned into a localized error text. IsModuleWorkingCorrectly is then derived from whether that
 * text is empty. The fallback-mode text goes to the base class at construction.
 */
using System;
using Common;
using Common.Configuration.Diagnostics;
using Configuration.SecurityForExchange.Diagnostics;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scanning;
using Enterprise.Common.Services;
using Enterprise.Scanning.Antispam;

namespace Updater.BusinessRules.SecurityForExchange
{
    public sealed class AntispamScannerChecker : FallbackingScannerModuleCheckerBase
    {
        public AntispamScannerChecker(Func<IAntispamScannerSmokeTester> antispamScannerBasesSmokeTester, IResourceProvider resourceProvider, IComponentLogger logger, IFallbackStatusProvider fallbackStatusProvider)
            : base(logger, fallbackStatusProvider, resourceProvider.GetString_ModuleDiagnostics_AntispamIsInFallbackMode())
        {
            _antispamScannerBasesSmokeTester = antispamScannerBasesSmokeTester;
            _resourceProvider = resourceProvider;
        }

        private string DescribeScanningOperationOutcome(AntispamScanResult scanResult)
        {
            // Critical is checked before timeout. A result that is both Critical and timed out
            // therefore reports the scanning error, not the timeout.
            if (scanResult.EngineResult.Status == ScanResultState.Critical)
                return _resourceProvider.GetString_ModuleDiagnostics_ErrorOccuredWhenScanningTestMessageForSpam();
            if (scanResult.IsScanTimedOut)
                return _resourceProvider.GetString_ModuleDiagnostics_ScanningTestMessageForSpamTimedOut();
            return String.Empty;
        }

        protected override void FillScannerDiagnosticsData(IModuleDiagnosticsSubset diagnosticsSubset)
        {
            // The delegate is invoked on every diagnostics fill, and a null result is rejected by
            // Guard.GetNotNull with this text. This runs outside the exception handler below, so a
            // failure here is not turned into an error message.
            var antispamScannerSmokeTester = Guard.GetNotNull(_antispamScannerBasesSmokeTester(), "_antispamScannerBasesSmokeTester returned null reference");
            // Exceptions handled by CriticalExceptionSafeHandle are logged and reported as the
            // generic scanning error text. A failing scan therefore still leaves a non-empty
            // message.
            diagnosticsSubset.ErrorMessage = Enterprise.Common.ExceptionHandling.CriticalExceptionSafeHandle(() => DescribeScanningOperationOutcome(antispamScannerSmokeTester.ScanTestMessageForSpam())
                , exception =>
                    {
                        Logger.WriteError(exception);
                        return _resourceProvider.GetString_ModuleDiagnostics_ErrorOccuredWhenScanningTestMessageForSpam();
                    });
            // An empty text means healthy. For example, a result that is neither Critical nor
            // timed out gives String.Empty, so the flag is true.
            diagnosticsSubset.IsModuleWorkingCorrectly = String.IsNullOrEmpty(diagnosticsSubset.ErrorMessage);
        }

        private readonly Func<IAntispamScannerSmokeTester> _antispamScannerBasesSmokeTester;
        private readonly IResourceProvider _resourceProvider;
    }
}
