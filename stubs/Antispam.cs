// Stand-in for the maker's framework (its antispam engine contracts and object store): the members that src/ calls.
using System;
using System.IO;
using Enterprise.Common.Scanning;
using Enterprise.Common.Utilities;
using Enterprise.Scanning.Antispam;

namespace Enterprise.Scanning.Antispam
{
    public class AntispamScanResult
    {
        public bool IsScanTimedOut { get; set; }
        public EngineResult EngineResult { get; set; }
    }

    public class Envelope
    {
        public Envelope(string clientAddress, string clientHostName, string heloName, string sender, string[] recipients)
        {
        }
    }

    public class KasConfiguration
    {
        public bool UseCloud { get; set; }
        public bool UseDns { get; set; }
        public bool UseGsg { get; set; }
        public bool UseSpf { get; set; }
    }

    public class AntispamFilterOptions
    {
    }

    public class AntispamScanSettings
    {
        private AntispamScanSettings(KasConfiguration kasConfiguration, AntispamFilterOptions filterOptions, TimeSpan timeout)
        {
            KasConfiguration = kasConfiguration;
            FilterOptions = filterOptions;
            Timeout = timeout;
        }

        public KasConfiguration KasConfiguration { get; }
        public AntispamFilterOptions FilterOptions { get; }
        public TimeSpan Timeout { get; }

        public static AntispamScanSettings CreateWithoutMimePartExtractingSettings(KasConfiguration kasConfiguration, AntispamFilterOptions filterOptions, TimeSpan timeout)
            => new AntispamScanSettings(kasConfiguration, filterOptions, timeout);
    }

    public interface IAntispamDataBaseCompiler
    {
        TemporaryDirectory CompileDataBase(string source, string destination);
    }
}

namespace Exchange.Scanning.Antispam.Interfaces
{
    public interface IAntispamScanner
    {
        AntispamScanResult Scan(object objectId, Envelope envelope, AntispamScanSettings settings, string description);
    }
}

namespace BusinessRules.Antispam
{
    public interface IAntispamConfigurationProvider
    {
        KasConfiguration CreateKasConfiguration();
        AntispamFilterOptions CreateFilterOptions();
    }
}

namespace Enterprise.ObjectStore
{
    public interface IStoredObject : IDisposable
    {
        object Id { get; }
        Stream Stream { get; }
    }

    public interface IObjectStore
    {
        IStoredObject CreateObject();
    }
}
