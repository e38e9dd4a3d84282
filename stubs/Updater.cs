// Stand-in for the maker's framework (its updater facade, updater PDK, updater tasks and transactions): the members that src/ calls.
using System;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Miscellaneous;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.UpdaterFacade;
using Enterprise.UpdaterPDK.Interfaces;

namespace Enterprise.UpdaterPDK.Interfaces
{
    public enum BasesInstructionSet
    {
        Test,
    }

    public abstract class UpdateParameters
    {
    }

    public class BasesParametersWithInstructionSet
    {
        // The two flags mean something to the updater itself, which is not stood in for; nothing here reads them.
        public BasesParametersWithInstructionSet(string basesFolder, bool firstFlag, bool secondFlag, string[] components, BasesInstructionSet instructionSet, string mirrorFolder)
        {
            Components = components;
        }

        public string[] Components { get; }
    }

    public class ConnectionSettings
    {
        public ConnectionSettings(IProxySettings2 proxySettings, IUpdaterConnectionSettingsSubset3 connectionSettings)
        {
            ProxySettings = proxySettings;
            UpdaterConnectionSettings = connectionSettings;
        }

        public IProxySettings2 ProxySettings { get; }
        public IUpdaterConnectionSettingsSubset3 UpdaterConnectionSettings { get; }
    }
}

namespace Enterprise.UpdaterFacade
{
    public sealed class UpdateSource
    {
        private UpdateSource(bool isVendorSource, string address)
        {
            IsVendorSource = isVendorSource;
            Address = address;
        }

        public bool IsVendorSource { get; }
        public string Address { get; }

        public static UpdateSource CreateVendorUpdateSource() => new UpdateSource(true, null);

        public static UpdateSource CreateUserSpecifiedUpdateSource(string address) => new UpdateSource(false, address);

        public override string ToString() => IsVendorSource ? "vendor update servers" : Address;
    }

    public interface IBasesInformationService
    {
        DateTime GetUpdateDate(BasesParametersWithInstructionSet parameters);
    }
}

namespace Enterprise.UpdaterFacade.DistributedSourceAddressResolver
{
    public interface IDistributedSourceAddressResolver
    {
        Uri ResolveAddress(string basesSourceAddress);
    }
}

namespace Enterprise.UpdaterFacade.UpdaterServices
{
    public class UpdateResult
    {
        public UpdateResult(UpdateResultCode updateResultCode)
        {
            UpdateResultCode = updateResultCode;
        }

        public UpdateResultCode UpdateResultCode { get; }
    }

    public class UpdateServiceArguments : UpdateParameters
    {
        public UpdateServiceArguments(UpdateSource updateSource, BasesParametersWithInstructionSet basesParameters, ConnectionSettings connectionSettings, string licenseSerialNumber)
        {
            UpdateSource = updateSource;
            BasesParameters = basesParameters;
            ConnectionSettings = connectionSettings;
            LicenseSerialNumber = licenseSerialNumber;
        }

        public UpdateSource UpdateSource { get; }
        public BasesParametersWithInstructionSet BasesParameters { get; }
        public ConnectionSettings ConnectionSettings { get; }
        public string LicenseSerialNumber { get; }

        public override string ToString()
            => $"source: {UpdateSource}; components: {string.Join(", ", BasesParameters.Components)}";
    }

    public interface IUpdateService
    {
        UpdateResult Update(UpdateServiceArguments updateParameters);
        void CancelUpdate();
        void SendStatistics(bool isUpdateSuccessed);
        int GetProgressPercentage();
        void UnpackUpdate();
    }
}

namespace Enterprise.UpdaterFacade.UpdaterServices.Adapters
{
    public static class UpdaterHelper
    {
        public static ConnectionSettings GetConnectionSettings(IProxySettings2 proxySettings, IUpdaterConnectionSettingsSubset3 connectionSettings)
            => new ConnectionSettings(proxySettings, connectionSettings);
    }
}

namespace Enterprise.Updater.Tasks
{
    public interface IBasesStatusNotificationMessagesProvider
    {
        string GetBasesOutdated(string formattedBasesIssueDate);
        string GetBasesUpToDate(string formattedBasesIssueDate);
        string GetBasesOutdatedEmailSubject();
        string GetBasesOutdatedEmailBody(string formattedBasesIssueDate);
    }

    public interface IAntispamCompiler
    {
        TemporaryDirectory CompileBases(string source, string destination);
    }
}

namespace Enterprise.Updater.Tasks.UpdaterTransactions
{
    public interface IBasesSmokeTester
    {
        void PerformBasesSmokeTest();
    }

    public class BadEngineStatusException : Exception
    {
    }

    public interface IBasesBackuper
    {
        void Backup();
        void Restore();
    }

    public interface IRollbackActionsPerformer
    {
        void PerformRollbackActions();
    }

    public enum UpdaterTransactionManagerEvents
    {
        TransactionBegun,
        TransactionCommitted,
        TransactionRolledBack,
    }

    public abstract class UpdaterTransactionManager<TTransactionSubset, TStatusSubset>
        where TTransactionSubset : IUpdaterTransactionSubset
    {
        private readonly IBasesBackuper _basesBackuper;
        private readonly IRollbackActionsPerformer _rollbackActionsPerformer;
        private readonly IConfigurationManager _configurationManager;
        private readonly IComponentLogger<UpdaterTransactionManagerEvents> _logger;
        private TStatusSubset _statusAtBegin;

        protected UpdaterTransactionManager(IBasesBackuper basesBackuper, IRollbackActionsPerformer rollbackActionsPerformer, IConfigurationManager configurationManager, IComponentLogger<UpdaterTransactionManagerEvents> logger)
        {
            _basesBackuper = basesBackuper;
            _rollbackActionsPerformer = rollbackActionsPerformer;
            _configurationManager = configurationManager;
            _logger = logger;
        }

        public void BeginTransaction()
        {
            _basesBackuper.Backup();
            _statusAtBegin = _configurationManager.Load<TStatusSubset>();
            SetTransactionOpen(true);
            _logger.Write(UpdaterTransactionManagerEvents.TransactionBegun);
        }

        public void CommitTransaction()
        {
            SetTransactionOpen(false);
            _logger.Write(UpdaterTransactionManagerEvents.TransactionCommitted);
        }

        public void RollbackTransaction()
        {
            _rollbackActionsPerformer.PerformRollbackActions();
            _basesBackuper.Restore();
            _configurationManager.Save(_statusAtBegin);
            SetTransactionOpen(false);
            _logger.Write(UpdaterTransactionManagerEvents.TransactionRolledBack);
        }

        private void SetTransactionOpen(bool isOpen)
        {
            var transactionSubset = _configurationManager.Load<TTransactionSubset>();
            transactionSubset.IsTransactionOpen = isOpen;
            _configurationManager.Save(transactionSubset);
        }
    }
}
