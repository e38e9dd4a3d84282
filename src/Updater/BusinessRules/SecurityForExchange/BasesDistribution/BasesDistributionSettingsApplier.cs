/*
 * Keeps two users of the bases distribution settings in step. Assigning BasesDistributionSettings
 * passes the same object first to the retranslation controller and then to the mirror update
 * starter. Reading the property returns only the controller's value.
 */
using Configuration.SecurityForExchange.Updates;

namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    public class BasesDistributionSettingsApplier
    {
        public BasesDistributionSettingsApplier(BasesRetranslationController basesRetranslationController, MirrorUpdateStarterOnConfigurationChange mirrorUpdateStarterOnConfigurationChange)
        {
            _basesRetranslationController = basesRetranslationController;
            _mirrorUpdateStarterOnConfigurationChange = mirrorUpdateStarterOnConfigurationChange;
        }

        public IBasesDistributionSettings BasesDistributionSettings
        {
            get { return _basesRetranslationController.BasesDistributionSettings; }
            set
            {
                _basesRetranslationController.BasesDistributionSettings = value;
                // The controller is set first. If its setter throws, the mirror starter keeps its
                // old settings and the two can differ.
                _mirrorUpdateStarterOnConfigurationChange.BasesDistributionSettings = value;
            }
        }

        private readonly BasesRetranslationController _basesRetranslationController;
        private readonly MirrorUpdateStarterOnConfigurationChange _mirrorUpdateStarterOnConfigurationChange;
    }
}
