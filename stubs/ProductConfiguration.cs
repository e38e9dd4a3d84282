// Stand-in for the product's configuration contracts (Configuration.SecurityForExchange): the members that src/ calls.
using Common.Configuration.Diagnostics;
using Enterprise.Common.Logging;
using Enterprise.Common.Services;
using Enterprise.Configuration.Subsets.Notifications;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scheduling.Configuration;

namespace Configuration.SecurityForExchange.Antivirus
{
    public interface IAntivirusUpdaterTaskSubset2 : IFrequentScheduleConfiguration
    {
    }
}

namespace Configuration.SecurityForExchange.Updates
{
    using System;

    public interface IBasesDistributionSettings : IFrequentScheduleConfiguration
    {
        bool IsBasesDistributor { get; }
        UpdateSourceUsagePolicy UpdateSource { get; }
        string UserSpecifiedSource { get; }
        string DistributedStorageSource { get; }
    }

    public interface IBasesDistributionUpdateStatusSubset
    {
        DateTime DateOfLastUpdate { get; set; }
        DateTime IssueDate { get; set; }
        UpdateResultCode ResultCode { get; set; }
        LastUpdateState Status { get; set; }
    }

    public interface IAntispamUpdaterTransactionSubset : IUpdaterTransactionSubset
    {
    }

    public interface IAntispamUpdateStatusSubset
    {
    }

    public interface IAntivirusUpdaterTransactionSubset : IUpdaterTransactionSubset
    {
    }

    public interface IAntivirusUpdateStatusSubset
    {
    }
}

namespace Configuration.SecurityForExchange.Notifications
{
    public interface INotificationListSubset5
    {
        ICommonSystemEventsNotificationsSettings BasesNotificationsSettings { get; }
    }
}

namespace Configuration.SecurityForExchange.Diagnostics
{
    public abstract class FallbackingScannerModuleCheckerBase
    {
        private readonly IFallbackStatusProvider _fallbackStatusProvider;
        private readonly string _fallbackMessage;

        protected FallbackingScannerModuleCheckerBase(IComponentLogger logger, IFallbackStatusProvider fallbackStatusProvider, string fallbackMessage)
        {
            Logger = logger;
            _fallbackStatusProvider = fallbackStatusProvider;
            _fallbackMessage = fallbackMessage;
        }

        protected IComponentLogger Logger { get; }

        public void FillDiagnosticsData(IModuleDiagnosticsSubset diagnosticsSubset)
        {
            if (_fallbackStatusProvider.IsInFallbackMode())
            {
                diagnosticsSubset.IsModuleWorkingCorrectly = false;
                diagnosticsSubset.ErrorMessage = _fallbackMessage;
                return;
            }

            FillScannerDiagnosticsData(diagnosticsSubset);
        }

        protected abstract void FillScannerDiagnosticsData(IModuleDiagnosticsSubset diagnosticsSubset);
    }
}
