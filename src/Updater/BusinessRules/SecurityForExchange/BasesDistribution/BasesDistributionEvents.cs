/*
 * Event identifiers that BasesRetranslator writes to its component logger.
 */
namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    public enum BasesDistributionEvents
    {
        BasesFetchedForRetranslation = 0,
    }
}
