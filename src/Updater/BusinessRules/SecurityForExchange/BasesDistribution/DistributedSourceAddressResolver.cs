/*
 * Builds a Uri by inserting a bases source address into a composite format string.
 */
namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using System;
    using Enterprise.Common;
    using Enterprise.UpdaterFacade.DistributedSourceAddressResolver;

    public class DistributedSourceAddressResolver : IDistributedSourceAddressResolver
    {
        private readonly string _uriFormat;

        public DistributedSourceAddressResolver(string uriFormat)
        {
            this._uriFormat = uriFormat;
        }

        public Uri ResolveAddress(string basesSourceAddress)
        {
            // Each {0} in the format receives basesSourceAddress. A malformed format throws
            // FormatException, and a result that is not an absolute URI throws UriFormatException.
            return new Uri(string.Format(_uriFormat, basesSourceAddress));
        }
    }
}
