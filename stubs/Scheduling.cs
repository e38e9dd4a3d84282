// Stand-in for the maker's framework (its scheduler's contracts and the schedule provider base): the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Scheduling
{
    public enum TaskStartReason
    {
        OnDemand,
    }

    public interface ITask
    {
        void Execute(TaskStartReason taskStartReason);
        void TryAbort();
    }

    public interface ITaskOperator
    {
        void Run(TaskStartReason taskStartReason);
    }
}

namespace Enterprise.Scheduling.Remote
{
    public interface IProgressReporter
    {
        object ReportProgress();
    }

    public class ProgressInfo
    {
        public ProgressInfo(int percentage)
        {
            Percentage = percentage;
        }

        public int Percentage { get; }
    }
}

namespace Enterprise.Scheduling.Configuration
{
    public interface IFrequentScheduleConfiguration
    {
        bool IsPeriodicRunEnabled { get; }
        TimeSpan RunPeriod { get; }
    }
}

namespace Enterprise.Common.Scheduling
{
    using Enterprise.Scheduling.Configuration;

    public sealed class PeriodicTimeCalculator
    {
        private readonly TimeSpan _period;

        internal PeriodicTimeCalculator(TimeSpan period)
        {
            _period = period;
        }

        internal DateTime GetNextTime(DateTime now) => now + _period;
    }

    public sealed class TaskSchedule
    {
        public TaskSchedule(PeriodicTimeCalculator nextTimeCalculator, string taskId)
        {
            NextTimeCalculator = nextTimeCalculator;
            TaskId = taskId;
        }

        internal PeriodicTimeCalculator NextTimeCalculator { get; }
        internal string TaskId { get; }
    }

    public abstract class ScheduleProvider
    {
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private TaskSchedule[] _schedules;

        protected ScheduleProvider(ICurrentTimeProvider currentTimeProvider, TaskSchedule[] schedules)
        {
            _currentTimeProvider = currentTimeProvider;
            _schedules = schedules;
        }

        /// <summary>The scheduler reads each task's id and its next run time, counted from now.</summary>
        public IEnumerable<(string TaskId, DateTime NextRunTime)> GetNextRunTimes()
        {
            var now = _currentTimeProvider.GetCurrentUtcTime();
            return _schedules.Select(schedule => (schedule.TaskId, schedule.NextTimeCalculator.GetNextTime(now))).ToArray();
        }

        protected void SetSchedules(IEnumerable<TaskSchedule> schedules)
        {
            _schedules = schedules.ToArray();
        }

        protected static IEnumerable<PeriodicTimeCalculator> GetNextTimeCalculators(IFrequentScheduleConfiguration configuration)
        {
            if (configuration.IsPeriodicRunEnabled)
                yield return new PeriodicTimeCalculator(configuration.RunPeriod);
        }
    }
}
