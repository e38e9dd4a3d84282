// The library's example: a bases mirror of two files, retranslated over HTTP on this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Updater.BusinessRules.SecurityForExchange.BasesDistribution;

// The HTTP prefix handed to the resolver and the client requests both use this port, so changing
// it here moves both.
const int Port = 8731;
var workFolder = Path.Combine(Path.GetTempPath(), "security-example");
// The trailing separator makes the mirror path read as a folder by anything that joins file names
// straight onto it.
var mirrorFolder = Path.Combine(workFolder, "mirror") + Path.DirectorySeparatorChar;
Directory.CreateDirectory(mirrorFolder);
File.WriteAllText(Path.Combine(mirrorFolder, "daily.kdc"), "anti-virus bases of 2026-12-11");
File.WriteAllText(Path.Combine(mirrorFolder, "spam.dat"), "anti-spam bases of 2026-12-11");

var resolver = new DistributedSourceAddressResolver("http://{0}:" + Port + "/bases");
var retranslator = new BasesRetranslator(new ThreadPoolJobExecuter(), mirrorFolder, workFolder, resolver, new ConsoleLogger());
retranslator.Fetch();

using var http = new HttpClient();
// The third name is never written to the mirror, so the output shows how the listener answers a
// file that is absent.
foreach (var name in new[] { "daily.kdc", "spam.dat", "missing.dat" })
{
    var response = await GetAsync(http, $"http://localhost:{Port}/bases/{name}");
    Console.WriteLine($"{name}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
}

// Stop comes before Dispose, matching the order the retranslator is shut down in here.
retranslator.Stop();
retranslator.Dispose();

// The retranslator starts its listener on a thread of its own: the first request may come before it listens.
static async Task<HttpResponseMessage> GetAsync(HttpClient http, string address)
{
    // There is no loop bound, so the exception filter sets the limit: attempts 1 to 49 swallow a
    // connection failure and wait 100 ms. Attempt 50 lets the exception escape, giving roughly 4.9
    // s of waiting in all.
    for (var attempt = 1; ; attempt++)
    {
        try
        {
            return await http.GetAsync(address);
        }
        catch (HttpRequestException) when (attempt < 50)
        {
            await Task.Delay(100);
        }
    }
}

class ThreadPoolJobExecuter : IJobExecuter
{
    /// <summary>
    /// Each job runs on a pool thread and is not awaited, so Add returns before the job starts.
    /// </summary>
    public void Add(Action job) => ThreadPool.QueueUserWorkItem(_ => job());
}

class ConsoleLogger : IComponentLogger<BasesDistributionEvents>
{
    /// <summary>
    /// Prints the enum value's name, or its number when it has no named member.
    /// </summary>
    public void Write(BasesDistributionEvents eventType) => Console.WriteLine(eventType);
}
