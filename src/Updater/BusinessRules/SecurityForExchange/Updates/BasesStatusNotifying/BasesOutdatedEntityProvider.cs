/*
 * Supplies the notification placeholder values for an outdated-bases message to the common
 * information entity base class, along with an empty entities provider. GetEntityValues maps three
 * keys to text: the bases type as given, the issue date in the current culture's general format
 * "g", and the obsolescence as whole days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Enterprise.Common.Aop;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;

namespace Updater.BusinessRules.SecurityForExchange.Tasks
{
    public sealed class BasesOutdatedEntityProvider : CommonInformationEntityProviderBase
    {
        public BasesOutdatedEntityProvider(string basesType, DateTime updateIssueDate, TimeSpan obsolescense, IResourceProvider resourceProvider)
            : base(new EmptyEntitiesProvider(), resourceProvider, GetEntityValues(basesType, updateIssueDate, obsolescense))
        {
        }


        private static IDictionary<string, string> GetEntityValues([NotEmpty] string basesType, DateTime updateIssueDate, TimeSpan obsolescense)
        {
            // Days is the whole-day part of the span and is not rounded. For example, 2 days 23
            // hours gives "2", and a negative span gives a negative number.
            return new Dictionary<string, string> { { BasesType, basesType }, { BasesIssueDate, updateIssueDate.ToString("g") }, { Outdated, obsolescense.Days.ToString(CultureInfo.InvariantCulture) } };
        }


        private const string BasesType = "BASES_TYPE";

        private const string BasesIssueDate = "BASES_ISSUE_DATE";

        private const string Outdated = "OUTDATED";
    }
}
