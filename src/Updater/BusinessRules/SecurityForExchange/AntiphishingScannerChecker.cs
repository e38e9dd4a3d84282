/*
 * Checks whether the antiphishing engine is running normally and records the outcome in module
 * diagnostics. The base class receives the logger, the fallback status provider and a localized
 * fallback-mode text when the object is built. This class supplies only
 * FillScannerDiagnosticsData, which sets the working flag from the engine status provider. It then
 * sets a localized error text only when the engine is not in normal mode.
 */
using System;
using Common.Configuration.Diagnostics;
using Configuration.SecurityForExchange.Diagnostics;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scanning;
using Enterprise.Common.Services;

namespace Updater.BusinessRules.SecurityForExchange
{
    public sealed class AntiphishingScannerChecker : FallbackingScannerModuleCheckerBase
    {
        public AntiphishingScannerChecker(IEngineStatusProvider antiphishingStatusProvider, IResourceProvider resourceProvider, IComponentLogger logger, IFallbackStatusProvider fallbackStatusProvider)
            : base(logger, fallbackStatusProvider, resourceProvider.GetString_ModuleDiagnostics_AntispamIsInFallbackMode())
        {
            _antiphishingStatusProvider = antiphishingStatusProvider;
            _resourceProvider = resourceProvider;
        }

        protected override void FillScannerDiagnosticsData(IModuleDiagnosticsSubset diagnosticsSubset)
        {
            diagnosticsSubset.IsModuleWorkingCorrectly = _antiphishingStatusProvider.CheckEngineIsInNormalMode();
            // The error text depends on the flag set just above, so these two lines must stay in
            // this order. A working engine gets String.Empty rather than null.
            diagnosticsSubset.ErrorMessage = !diagnosticsSubset.IsModuleWorkingCorrectly ? _resourceProvider.GetString_ModuleDiagnostics_ErrorOccuredWhenScanningTestMessageForSpam() : String.Empty;
        }

        private readonly IEngineStatusProvider _antiphishingStatusProvider;
        private readonly IResourceProvider _resourceProvider;
    }
}
