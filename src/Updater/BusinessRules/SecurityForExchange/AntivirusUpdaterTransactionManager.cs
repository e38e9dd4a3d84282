/*
 * Binds the generic updater transaction manager to the antivirus transaction and update-status
 * configuration subsets. The class declares nothing beyond a constructor, which passes its four
 * dependencies straight to the base class: the bases backuper, the rollback performer, the
 * configuration manager and the logger.
 */
using Configuration.SecurityForExchange.Updates;
using Enterprise.Configuration;
using Enterprise.Common.Logging;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Updater.Tasks.UpdaterTransactions;

namespace Updater.BusinessRules.SecurityForExchange
{
    public class AntivirusUpdaterTransactionManager : UpdaterTransactionManager<IAntivirusUpdaterTransactionSubset, IAntivirusUpdateStatusSubset>
    {
        public AntivirusUpdaterTransactionManager(IBasesBackuper basesBackuper, IRollbackActionsPerformer rollbackActionsPerformer, IConfigurationManager configurationManager, IComponentLogger<UpdaterTransactionManagerEvents> logger)
            : base(basesBackuper, rollbackActionsPerformer, configurationManager, logger)
        {
        }
    }
}
