// Stand-in for the maker's framework (its configuration manager and configuration subsets): declarations that src/ calls.
namespace Enterprise.Configuration
{
    public interface IConfigurationManager
    {
        T Load<T>();
        void Save<T>(T subset);
    }
}

namespace Enterprise.Configuration.Subsets.Miscellaneous
{
    public interface IProxySettings2
    {
    }
}

namespace Enterprise.Configuration.Subsets.Updates
{
    public enum UpdateResultCode
    {
        FinishedSuccessfully,
        NewBasesAreNotAvailable,
        NotStartedWithPossibleCause,
        LicenseViolation,
        Cancel,
        Success = FinishedSuccessfully,
        BasesAreUpToDate = NewBasesAreNotAvailable,
    }

    public enum UpdateSourceUsagePolicy
    {
        VendorUpdateServers,
        UserSpecifiedSource,
        DistributedStorage,
    }

    public enum LastUpdateState
    {
        Success,
        UpdateIsNotPossible,
        Error,
    }

    public interface IUpdaterConnectionSettingsSubset3
    {
    }

    public interface IUpdaterTransactionSubset
    {
        bool IsTransactionOpen { get; set; }
    }
}

namespace Enterprise.Configuration.Subsets.Notifications
{
    public interface IEmailSendingSettingsSubset
    {
        string AdministratorEmailAddress { get; }
    }

    public interface ICommonSystemEventsNotificationsSettings
    {
        bool DoSendToAdditionalAddresses { get; }
        string AdditionalAddresses { get; }
        bool DoSendToAdministrator { get; }
    }
}
