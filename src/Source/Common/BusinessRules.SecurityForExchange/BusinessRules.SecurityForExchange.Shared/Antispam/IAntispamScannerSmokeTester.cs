namespace Updater.BusinessRules.SecurityForExchange
{
    using Enterprise.Scanning.Antispam;

    /// <summary>
    /// Implementations report whether the antispam engine works through the returned scan result.
    /// </summary>
    public interface IAntispamScannerSmokeTester
    {
        /// <summary>
        /// Проверяет возможность работы антиспам, выполняя
        /// сканирование тестового сообщения.
        /// </summary>
        AntispamScanResult ScanTestMessageForSpam();
    }
}
