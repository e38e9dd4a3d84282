namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using System.ServiceModel;

    /// <summary>
    /// Retranslates bases to specifieds clients.
    /// </summary>
    [ServiceContract]
    public interface IBasesRetranslator
    {
        /// <summary>
        /// The controller calls this after a successful mirror update or on gaining the distributor
        /// role.
        /// </summary>
        [OperationContract]
        void Fetch();

        [OperationContract]
        void Stop();
    }
}
