/*
 * Base class for schedule providers that start with an empty schedule list and replace it each
 * time a frequent-schedule configuration is assigned. Each next-time calculator from the
 * configuration becomes a TaskSchedule tagged with UpdaterId, followed by any extra schedules a
 * subclass yields.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.Updates;
using Enterprise.Common;
using Enterprise.Common.Scheduling;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Scheduling.Configuration;

namespace Updater.BusinessRules.SecurityForExchange
{
    public abstract class UpdaterScheduleProvider : ScheduleProvider
    {
        protected UpdaterScheduleProvider(ICurrentTimeProvider currentTimeProvider)
            : base(currentTimeProvider, new TaskSchedule[] { })
        {
        }

        /// <summary>
        /// Read inside the Select lambda below, at the time SetSchedules enumerates the sequence.
        /// Set it before assigning UpdaterSchedule for it to appear in the schedules.
        /// </summary>
        public string UpdaterId { private get; set; }

        protected IFrequentScheduleConfiguration UpdaterSchedule
        {
            set { SetSchedules(GetUpdateTaskSchedules(value).Concat(GetAdditionalSchedules())); }
        }

        protected virtual IEnumerable<TaskSchedule> GetAdditionalSchedules()
        {
            // Empty by default, so only the update schedules are set unless a subclass overrides
            // this.
            yield break;
        }

        private IEnumerable<TaskSchedule> GetUpdateTaskSchedules(IFrequentScheduleConfiguration schedule)
        {
            return GetNextTimeCalculators(schedule).Select(nextTimeCalculator => new TaskSchedule(nextTimeCalculator, UpdaterId));
        }
    }
}
