/*
 * Schedule provider for the antivirus updater task; its task subset can only be written, and each
 * assignment becomes the base class's UpdaterSchedule.
 */
using Enterprise.Common;
using Enterprise.Scheduling.Remote;

namespace Updater.BusinessRules.SecurityForExchange.Antivirus
{
    using System;
    using Configuration.SecurityForExchange.Antivirus;
    using Configuration.SecurityForExchange.Updates;

    public sealed class AntivirusUpdaterScheduleProvider : UpdaterScheduleProvider
    {
        public AntivirusUpdaterScheduleProvider(ICurrentTimeProvider currentTimeProvider)
            : base(currentTimeProvider)
        {
        }

        /// <summary>
        /// Reading the property throws NotSupportedException, so callers can only assign the
        /// subset.
        /// </summary>
        public IAntivirusUpdaterTaskSubset2 AntivirusUpdaterTaskSubset
        {
            set { UpdaterSchedule = value; }
            get { throw new NotSupportedException(); }
        }
    }
}
