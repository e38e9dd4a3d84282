/*
 * Wraps another update service and writes a localized error to the component log when an update
 * ends with a failing result code. Update calls the inner service first, then logs, and returns
 * the inner result unchanged. Cancel, statistics, progress and unpack calls are forwarded as they
 * are, without logging.
 */
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.UpdaterFacade.UpdaterServices;
using Enterprise.UpdaterPDK.Interfaces;

namespace Updater.BusinessRules.SecurityForExchange.UpdaterServices
{
    public sealed class LoggingUpdateServiceDecorator : IUpdateService
    {
        public LoggingUpdateServiceDecorator(IUpdateService updateService, IComponentLogger componentLogger, IResourceProvider resourceProvider)
        {
            _updateService = updateService;
            _componentLogger = componentLogger;
            _resourceProvider = resourceProvider;
        }

        public UpdateResult Update(UpdateServiceArguments updateParameters)
        {
            var result = _updateService.Update(updateParameters);
            // Logging happens only after Update returns. If the inner service throws, nothing is
            // logged here and the exception propagates to the caller.
            LogResult(result.UpdateResultCode, updateParameters);
            return result;
        }

        public void CancelUpdate()
        {
            _updateService.CancelUpdate();
        }

        public void SendStatistics(bool isUpdateSuccessed)
        {
            _updateService.SendStatistics(isUpdateSuccessed);
        }

        public int GetProgressPercentage()
        {
            return _updateService.GetProgressPercentage();
        }

        public void UnpackUpdate()
        {
            _updateService.UnpackUpdate();
        }

        private void LogResult(UpdateResultCode updateResult, UpdateParameters updateParameters)
        {
            switch (updateResult)
            {
                // Success, already up-to-date bases and cancellation count as normal outcomes and
                // are not logged. Every other code falls to the default branch, including codes
                // added to the enum later.
                case UpdateResultCode.Success:
                case UpdateResultCode.BasesAreUpToDate:
                case UpdateResultCode.Cancel:
                    break;
                default:
                    // The message combines the result code's name, localized by
                    // AttributeBasedEnumValueLocalizer, with the ToString text of the update
                    // parameters.
                    _componentLogger.WriteError(_resourceProvider.GetString_Updater_UpdateOperationFailed(AttributeBasedEnumValueLocalizer<UpdateResultCode>.GetLocalizedValue(updateResult, _resourceProvider), updateParameters.ToString()));
                    break;
            }
        }


        private readonly IComponentLogger _componentLogger;
        private readonly IResourceProvider _resourceProvider;
        private readonly IUpdateService _updateService;
    }
}
