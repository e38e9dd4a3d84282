// Stand-in for the maker's framework (Enterprise.Common and its namespaces): the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Common
{
    public interface ICurrentTimeProvider
    {
        DateTime GetCurrentUtcTime();
    }

    public class InvalidEnumValueException : Exception
    {
        public InvalidEnumValueException(Enum value)
            : base("Invalid enum value: " + value)
        {
        }
    }

    public static class Guard
    {
        public static void CheckTrue(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public static T GetNotNull<T>(T value, string message)
        {
            if (value == null)
                throw new InvalidOperationException(message);
            return value;
        }
    }

    public static class ExceptionHandling
    {
        public static T CriticalExceptionSafeHandle<T>(Func<T> function, Func<Exception, T> handler)
        {
            try
            {
                return function();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException || exception is StackOverflowException || exception is AccessViolationException))
            {
                return handler(exception);
            }
        }
    }

    public static class Extensions
    {
        public static void DisposeIfDisposable(this object value) => (value as IDisposable)?.Dispose();

        public static bool IsNotBlank(this string value) => !string.IsNullOrWhiteSpace(value);
    }
}

namespace Enterprise.Common.Helpers
{
    public static class PathHelper
    {
        public static void EnsureDirectoryExists(string path) => Directory.CreateDirectory(path);
    }
}

namespace Enterprise.Common.Licensing
{
    public interface ILicensingStatusInfo
    {
        bool IsUpdateAllowed { get; }
    }

    public interface ILicensingStatusProvider
    {
        ILicensingStatusInfo GetLicensingStatusInfo();
    }

    public interface ILicensingKeyDataProvider
    {
        string GetLicensingKeySerialNumber();
    }
}

namespace Enterprise.Common.Logging
{
    public enum EventSeverity
    {
        Success,
        Warning,
    }

    public interface IComponentLogger
    {
        void Write(EventSeverity severity, string message);
        void WriteError(string message);
        void WriteError(Exception exception);
    }

    public interface IComponentLogger<TEvent>
    {
        void Write(TEvent eventType);
    }

    public interface IEventLogLogger
    {
        void Write(string message, EventSeverity severity, string source, int eventId);
    }
}

namespace Enterprise.Common.Localizing
{
    public interface IResourceProvider
    {
        string GetString(string name);
    }

    public static class AttributeBasedEnumValueLocalizer<TEnum> where TEnum : struct, Enum
    {
        public static string GetLocalizedValue(TEnum value, IResourceProvider resourceProvider)
            => resourceProvider.GetString(typeof(TEnum).Name + "_" + value) ?? value.ToString();
    }
}

namespace Enterprise.Common.Aop
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NotEmptyAttribute : Attribute
    {
    }
}

namespace Enterprise.Common.Mailing
{
    public enum EmailMessageBodyType
    {
        PlainText,
    }

    public class EmailMessage
    {
        public List<string> ToRecipients { get; } = new List<string>();
        public string Body { get; set; }
        public string Subject { get; set; }
        public EmailMessageBodyType BodyType { get; set; }
    }

    public interface IEmailSender
    {
        void SendEmail(EmailMessage message);
    }
}

namespace Enterprise.Common.Scanning
{
    public enum ScanResultState
    {
        Clean,
        Critical,
    }

    public class EngineResult
    {
        public ScanResultState Status { get; set; }
    }

    public interface IEngineStatusProvider
    {
        bool CheckEngineIsInNormalMode();
    }
}

namespace Enterprise.Common.Services
{
    public interface IFallbackStatusProvider
    {
        bool IsInFallbackMode();
    }
}

namespace Enterprise.Common.Threading
{
    public interface IGuard
    {
        void ExecuteGuarded(Action action);
    }

    public interface IJobExecuter
    {
        void Add(Action job);
    }
}

namespace Enterprise.Common.Threading.SynchronizedCollections
{
    public class SynchronizedDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { lock (_items) return _items[key]; }
            set { lock (_items) _items[key] = value; }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_items) return _items.TryGetValue(key, out value);
        }
    }
}

namespace Enterprise.Common.Updater
{
    using Enterprise.Common.Logging;

    public interface IBasesStatusNotifier
    {
        void NotifyOutdated(string emailBody, string emailSubject, string eventLogMessage, EventSeverity eventLogSeverity);
        void NotifyUpToDate(string eventLogMessage);
    }
}

namespace Enterprise.Common.Utilities
{
    public sealed class TemporaryDirectory : IDisposable
    {
        private readonly string _path;

        public TemporaryDirectory(string path)
        {
            _path = path;
        }

        public void Dispose()
        {
            if (Directory.Exists(_path))
                Directory.Delete(_path, true);
        }
    }
}
