/*
 * Turns named entries of the product's string resources into finished text. Each public method is
 * an extension on IResourceProvider that passes one fixed resource key, plus its own arguments in
 * order, to the private Format helper. Format asks the provider for the template under that key
 * and fills its placeholders using the current culture. The static ResourceManager is built
 * separately from this type; the methods here never read through it.
 */
using System.Globalization;
using System.Resources;
using Enterprise.Common.Localizing;

namespace Updater.BusinessRules.SecurityForExchange
{
    /// <summary>
    /// The product's strings (ProductStrings.resx), each read through the resource provider and formatted with its arguments.
    /// </summary>
    public static class ProductStrings
    {
        /// <summary>
        /// Looks up resources by this class's full type name; Format below reads templates from the
        /// provider argument instead.
        /// </summary>
        public static readonly ResourceManager ResourceManager = new ResourceManager(typeof(ProductStrings));

        /// <summary>
        /// Keys with no arguments call Format with an empty array, so a template that contains a
        /// placeholder would throw FormatException.
        /// </summary>
        public static string GetString_ModuleDiagnostics_AntispamIsInFallbackMode(this IResourceProvider resourceProvider)
            => Format(resourceProvider, "ModuleDiagnostics_AntispamIsInFallbackMode");

        public static string GetString_ModuleDiagnostics_ErrorOccuredWhenScanningTestMessageForSpam(this IResourceProvider resourceProvider)
            => Format(resourceProvider, "ModuleDiagnostics_ErrorOccuredWhenScanningTestMessageForSpam");

        public static string GetString_ModuleDiagnostics_ScanningTestMessageForSpamTimedOut(this IResourceProvider resourceProvider)
            => Format(resourceProvider, "ModuleDiagnostics_ScanningTestMessageForSpamTimedOut");

        /// <summary>
        /// Argument order fixes the placeholders: result fills {0} and parameters fills {1}.
        /// </summary>
        public static string GetString_Updater_UpdateOperationFailed(this IResourceProvider resourceProvider, string result, string parameters)
            => Format(resourceProvider, "Updater_UpdateOperationFailed", result, parameters);

        public static string GetString_Updater_AntispamBasesOutdatedEventLogMessage(this IResourceProvider resourceProvider, string issueDate)
            => Format(resourceProvider, "Updater_AntispamBasesOutdatedEventLogMessage", issueDate);

        public static string GetString_Updater_AntispamBasesUpToDateEventLogMessage(this IResourceProvider resourceProvider, string issueDate)
            => Format(resourceProvider, "Updater_AntispamBasesUpToDateEventLogMessage", issueDate);

        public static string GetString_Updater_AntispamBasesOutdatedNotificationSubject(this IResourceProvider resourceProvider, string hostName)
            => Format(resourceProvider, "Updater_AntispamBasesOutdatedNotificationSubject", hostName);

        /// <summary>
        /// issueDate fills {0} and hostName fills {1}; a template that swaps them gives swapped
        /// text but still formats.
        /// </summary>
        public static string GetString_Updater_AntispamBasesOutdatedNotificationBody(this IResourceProvider resourceProvider, string issueDate, string hostName)
            => Format(resourceProvider, "Updater_AntispamBasesOutdatedNotificationBody", issueDate, hostName);

        public static string GetString_Updater_AntivirusBasesOutdatedEventLogMessage(this IResourceProvider resourceProvider, string issueDate)
            => Format(resourceProvider, "Updater_AntivirusBasesOutdatedEventLogMessage", issueDate);

        public static string GetString_Updater_AntivirusBasesUpToDateEventLogMessage(this IResourceProvider resourceProvider, string issueDate)
            => Format(resourceProvider, "Updater_AntivirusBasesUpToDateEventLogMessage", issueDate);

        public static string GetString_Updater_AntivirusBasesOutdatedNotificationSubject(this IResourceProvider resourceProvider, string hostName)
            => Format(resourceProvider, "Updater_AntivirusBasesOutdatedNotificationSubject", hostName);

        /// <summary>
        /// The antivirus subject and body take the same arguments in the same order as the antispam
        /// ones above.
        /// </summary>
        public static string GetString_Updater_AntivirusBasesOutdatedNotificationBody(this IResourceProvider resourceProvider, string issueDate, string hostName)
            => Format(resourceProvider, "Updater_AntivirusBasesOutdatedNotificationBody", issueDate, hostName);

        /// <summary>
        /// Because these are extension methods, a null provider reaches this line and fails on the
        /// GetString call. A null template makes string.Format throw ArgumentNullException.
        /// CurrentCulture shapes how any non-string argument is written.
        /// </summary>
        private static string Format(IResourceProvider resourceProvider, string name, params object[] arguments)
            => string.Format(CultureInfo.CurrentCulture, resourceProvider.GetString(name), arguments);
    }
}
