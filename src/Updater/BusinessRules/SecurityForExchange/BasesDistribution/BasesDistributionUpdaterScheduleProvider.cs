/*
 * Turns bases distribution settings into updater task schedules. Its write-only property hands the
 * settings to the inherited UpdaterSchedule setter, which rebuilds the schedule list.
 */
using System;
using Configuration.SecurityForExchange.Updates;
using Enterprise.Common;

namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    public sealed class BasesDistributionUpdaterScheduleProvider : UpdaterScheduleProvider
    {
        public BasesDistributionUpdaterScheduleProvider(ICurrentTimeProvider currentTimeProvider)
            : base(currentTimeProvider)
        {
        }

        public IBasesDistributionSettings BasesDistributionSettings
        {
            // Reading is not supported. The property only pushes settings in.
            get { throw new NotSupportedException(); }
            set { UpdaterSchedule = value; }
        }
    }
}
