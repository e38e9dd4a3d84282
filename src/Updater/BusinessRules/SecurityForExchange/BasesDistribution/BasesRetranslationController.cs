namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using System;
    using System.Linq;
    using Enterprise.Common;
    using Enterprise.Common.Licensing;
    using Enterprise.Common.Logging;
    using Enterprise.Common.Scheduling;
    using Enterprise.Common.Threading;
    using Enterprise.Common.Threading.SynchronizedCollections;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Subsets.Miscellaneous;
    using Enterprise.Configuration.Subsets.Updates;
    using Enterprise.Scheduling;
    using Enterprise.Scheduling.Remote;
    using Enterprise.UpdaterFacade;
    using Enterprise.UpdaterFacade.DistributedSourceAddressResolver;
    using Enterprise.UpdaterFacade.UpdaterServices;
    using Enterprise.UpdaterFacade.UpdaterServices.Adapters;
    using Enterprise.UpdaterPDK.Interfaces;

    /// <summary>
    /// Scheduled task that refreshes the bases mirror only while this server is a bases
    /// distributor, then has the retranslator fetch the new bases.
    /// </summary>
    public class BasesRetranslationController : IProgressReporter, ITask
    {
        private Configuration.SecurityForExchange.Updates.IBasesDistributionSettings _basesDistributionSettings;
        private bool _updateIsInProgress;
        private bool _isLastUpdateSucceeded;
        private readonly IUpdateService _updateService;
        private readonly IBasesInformationService _basesInformationService;
        private readonly string _mirrorBasesFolder;
        private readonly string _basesFolder;
        private readonly IBasesRetranslator _basesRetranslator;
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly IGuard _updaterTaskGuard;
        private readonly IConfigurationManager _configurationManager;
        private readonly IDistributedSourceAddressResolver _distributedSourceAddressResolver;
        private readonly ILicensingStatusProvider _licensingStatusProvider;
        private readonly ILicensingKeyDataProvider _licensingKeyDataProvider;
        private readonly IComponentLogger _logger;

        public BasesRetranslationController(
            IBasesRetranslator basesRetranslator, 
            ICurrentTimeProvider currentTimeProvider, 
            ComponentsRetranslationConfiguration[] retranslationConfigurations, 
            IUpdateService updateService,
            string mirrorBasesFolder,
            string basesFolder,
            IGuard updaterTaskGuard,
            IConfigurationManager configurationManager,
            IBasesInformationService basesInformationService,
            IDistributedSourceAddressResolver distributedSourceAddressResolver,
            ILicensingStatusProvider licensingStatusProvider,
            ILicensingKeyDataProvider licensingKeyDataProvider,
            IComponentLogger logger)
        {
            UserSourceUri = string.Empty;
            _basesRetranslator = basesRetranslator;
            _currentTimeProvider = currentTimeProvider;
            RetranslationConfigurations = retranslationConfigurations;
            _updateService = updateService;
            _mirrorBasesFolder = mirrorBasesFolder;
            _basesFolder = basesFolder;
            _updaterTaskGuard = updaterTaskGuard;
            _configurationManager = configurationManager;
            _basesInformationService = basesInformationService;
            _distributedSourceAddressResolver = distributedSourceAddressResolver;
            _licensingStatusProvider = licensingStatusProvider;
            _licensingKeyDataProvider = licensingKeyDataProvider;
            _logger = logger;
        }

        public string UserSourceUri { get; set; }
        public ComponentsRetranslationConfiguration[] RetranslationConfigurations { get; }

        public Configuration.SecurityForExchange.Updates.IBasesDistributionSettings BasesDistributionSettings
        {
            get
            {
                return _basesDistributionSettings;
            }

            set
            {
                // The value must not be null. Fetch runs only when switching into the distributor
                // role, so repeated assignments do not refetch.
                var wasBasesDistributor = _basesDistributionSettings != null && _basesDistributionSettings.IsBasesDistributor;
                _basesDistributionSettings = value;

                if (value.IsBasesDistributor && !wasBasesDistributor)
                {
                    _basesRetranslator.Fetch();
                }

                // Stop runs on every non-distributor assignment, including repeated ones.
                if (!value.IsBasesDistributor)
                {
                    _basesRetranslator.Stop();
                }
            }
        }

        public void Execute(TaskStartReason taskStartReason)
        {
            // No run happens until settings have been assigned.
            if (_basesDistributionSettings == null || !_basesDistributionSettings.IsBasesDistributor)
            {
                return;
            }

            if (_licensingStatusProvider.GetLicensingStatusInfo().IsUpdateAllowed)
            {
                UpdateMirror();
                return;
            }

            _logger.Write(EventSeverity.Warning, "BasesRetranslationController: update cannot be started because of license violation.");
            // Clearing the flag makes the next allowed run request all components, ignoring their
            // intervals.
            _isLastUpdateSucceeded = false;
            UpdateStatusSubset(UpdateResultCode.LicenseViolation);
        }

        public void TryAbort()
        {
            // Cancels through the update service even when no update is running.
            _updateService.CancelUpdate();
        }

        public object ReportProgress()
        {
            // Reports 0 whenever no update is in progress.
            return new ProgressInfo(_updateIsInProgress
                ? _updateService.GetProgressPercentage()
                : 0);
        }

        private void UpdateMirror()
        {
            try
            {
                this._updaterTaskGuard.ExecuteGuarded(() =>
                {
                    // Checked again inside the guard because the settings may have changed while
                    // waiting for it.
                    if (!_basesDistributionSettings.IsBasesDistributor)
                    {
                        return;
                    }

                    _updateIsInProgress = true;

                    // A non-empty UserSourceUri overrides the configured source policy.
                    var updateSource =
                        string.IsNullOrEmpty(UserSourceUri)
                            ? CreateUpdateSource()
                            : UpdateSource.CreateUserSpecifiedUpdateSource(UserSourceUri);

                    var resultCode = _updateService.Update(CreateUpdateServiceArguments(updateSource))
                        .UpdateResultCode;
                    UpdateStatusSubset(resultCode);

                    // "No new bases" counts as success, so per-component intervals stay in force
                    // on the next run.
                    _isLastUpdateSucceeded = resultCode == UpdateResultCode.FinishedSuccessfully
                                             || resultCode == UpdateResultCode.NewBasesAreNotAvailable;

                    // Fetching only makes sense when the mirror actually received new bases.
                    if (resultCode == UpdateResultCode.FinishedSuccessfully)
                    {
                        _basesRetranslator.Fetch();
                    }
                });
            }
            catch
            {
                // A failed run makes the next run ignore intervals and request everything again.
                _isLastUpdateSucceeded = false;
                throw;
            }
            finally
            {
                // Resets the progress reporting even after an exception.
                _updateIsInProgress = false;
            }
        }

        private UpdateServiceArguments CreateUpdateServiceArguments(UpdateSource updateSource)
        {
            return new UpdateServiceArguments(
                updateSource,
                CreateBasesParameters(GetComponentsToUpdate()),
                CreateConnectionSettings(),
                _licensingKeyDataProvider.GetLicensingKeySerialNumber());
        }

        private BasesParametersWithInstructionSet CreateBasesParameters(string[] components)
        {
            // The positional arguments must match the constructor's parameter order.
            return new BasesParametersWithInstructionSet(
                this._basesFolder,
                true,
                false,
                components,
                BasesInstructionSet.Test,
                this._mirrorBasesFolder);
        }

        private ConnectionSettings CreateConnectionSettings()
        {
            return UpdaterHelper.GetConnectionSettings(
                _configurationManager.Load<IProxySettings2>(),
                _configurationManager.Load<IUpdaterConnectionSettingsSubset3>());
        }

        private UpdateSource CreateUpdateSource()
        {
            switch (BasesDistributionSettings.UpdateSource)
            {
                case UpdateSourceUsagePolicy.VendorUpdateServers:
                    return UpdateSource.CreateVendorUpdateSource();
                case UpdateSourceUsagePolicy.UserSpecifiedSource:
                    return UpdateSource.CreateUserSpecifiedUpdateSource(BasesDistributionSettings.UserSpecifiedSource);
                // The distributed storage address is resolved again on every run.
                case UpdateSourceUsagePolicy.DistributedStorage:
                    return
                        UpdateSource.CreateUserSpecifiedUpdateSource(
                            _distributedSourceAddressResolver.ResolveAddress(
                                BasesDistributionSettings.DistributedStorageSource).AbsoluteUri);
                default:
                    // An unknown policy aborts the update.
                    throw new InvalidEnumValueException(BasesDistributionSettings.UpdateSource);
            }
        }

        private void UpdateStatusSubset(UpdateResultCode resultCode)
        {
            var statusSubset = _configurationManager.Load<Configuration.SecurityForExchange.Updates.IBasesDistributionUpdateStatusSubset>();
            // The date is stamped for every result. IssueDate below changes only on full success,
            // so otherwise the previous value stays.
            statusSubset.DateOfLastUpdate = _currentTimeProvider.GetCurrentUtcTime();

            if (resultCode == UpdateResultCode.FinishedSuccessfully)
            {
                // Issue date is read across all components, not only the subset updated this run.
                var parameters = CreateBasesParameters(GetAllComponents());
                statusSubset.IssueDate = _basesInformationService.GetUpdateDate(parameters);
            }

            statusSubset.ResultCode = resultCode;

            switch (resultCode)
            {
                case UpdateResultCode.FinishedSuccessfully:
                case UpdateResultCode.NewBasesAreNotAvailable:
                    statusSubset.Status = LastUpdateState.Success;
                    break;

                case UpdateResultCode.NotStartedWithPossibleCause:
                    statusSubset.Status = LastUpdateState.UpdateIsNotPossible;
                    break;

                default:
                    statusSubset.Status = LastUpdateState.Error;
                    break;
            }

            _configurationManager.Save(statusSubset);
        }

        /// <summary>
        /// Last time each configuration was included in an update request.
        /// </summary>
        private readonly SynchronizedDictionary<ComponentsRetranslationConfiguration, DateTime> _componentUpdateDates
            = new SynchronizedDictionary<ComponentsRetranslationConfiguration, DateTime>();

        private string[] GetComponentsToUpdate()
        {
            var now = _currentTimeProvider.GetCurrentUtcTime();

            var result = Enumerable.Empty<string>();
            foreach (var item in RetranslationConfigurations)
            {
                DateTime lastBasesUpdateTime;
                // Intervals apply only after a successful run; otherwise every configuration is
                // included.
                if (_isLastUpdateSucceeded && _componentUpdateDates.TryGetValue(item, out lastBasesUpdateTime))
                {
                    // Example: interval 1h, last included at 10:00. The item is skipped at 10:30
                    // and still at 11:00, because "equal" counts as too early.
                    var shouldSkipAsTooEarlyForUpdate = (now - lastBasesUpdateTime) <= item.MinimalUpdateInterval;
                    if (shouldSkipAsTooEarlyForUpdate)
                    {
                        continue;
                    }
                }

                result = result.Concat(item.ComponentNames);
                // Stamped when selected, before the update runs. If the update fails, the cleared
                // success flag bypasses the stamp.
                _componentUpdateDates[item] = now;
            }

            // Names shared by several configurations are requested once. The array is empty when
            // every configuration is skipped.
            return result.Distinct().ToArray();
        }

        private string[] GetAllComponents()
        {
            return this.RetranslationConfigurations.SelectMany(item => item.ComponentNames).Distinct().ToArray();
        }
    }
}
