/*
 * Binds the generic updater transaction manager to the antispam transaction and update-status
 * configuration subsets. The class adds no members of its own: its constructor forwards the bases
 * backuper, the rollback performer, the configuration manager and the logger to the base class
 * unchanged.
 */
using Configuration.SecurityForExchange.Updates;
using Enterprise.Configuration;
using Enterprise.Common.Logging;
using Enterprise.Updater.Tasks.UpdaterTransactions;

namespace Updater.BusinessRules.SecurityForExchange
{
    public class AntispamUpdaterTransactionManager : UpdaterTransactionManager<IAntispamUpdaterTransactionSubset, IAntispamUpdateStatusSubset>
    {
        public AntispamUpdaterTransactionManager(IBasesBackuper basesBackuper, IRollbackActionsPerformer rollbackActionsPerformer, IConfigurationManager configurationManager, IComponentLogger<UpdaterTransactionManagerEvents> logger)
            : base(basesBackuper, rollbackActionsPerformer, configurationManager, logger)
        {
        }
    }
}
