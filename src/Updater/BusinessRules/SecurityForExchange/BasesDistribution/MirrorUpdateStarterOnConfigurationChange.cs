/*
 * Runs the mirror update task on demand when distribution settings are assigned for the first time
 * or when their IsBasesDistributor flag changes.
 */
using Enterprise.Scheduling;
using Enterprise.UpdaterFacade;

namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using Enterprise.Common.Scheduling;
    using Configuration.SecurityForExchange.Updates;
    public class MirrorUpdateStarterOnConfigurationChange
    {
        private Configuration.SecurityForExchange.Updates.IBasesDistributionSettings _basesDistributionSettings;
        private readonly ITaskOperator _updateMirrorTaskOperator;

        public MirrorUpdateStarterOnConfigurationChange(ITaskOperator updateMirrorTaskOperator)
        {
            _updateMirrorTaskOperator = updateMirrorTaskOperator;
        }

        public Configuration.SecurityForExchange.Updates.IBasesDistributionSettings BasesDistributionSettings
        {
            get
            {
                return _basesDistributionSettings;
            }

            // Settings whose IsBasesDistributor equals the stored flag are dropped, so the getter
            // keeps returning the earlier object even if other settings differ. The first
            // assignment always runs the task because the field starts null; a null assigned then
            // is stored without its flag being read, while a null assigned later throws when its
            // flag is read.
            set
            {
                if (_basesDistributionSettings != null
                    && _basesDistributionSettings.IsBasesDistributor == value.IsBasesDistributor)
                {
                    return;
                }

                _basesDistributionSettings = value;
                _updateMirrorTaskOperator.Run(TaskStartReason.OnDemand);
            }
        }
    }
}
