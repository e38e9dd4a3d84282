/*
 * Serves a snapshot of the mirror directory over HTTP. The first Fetch starts a single listener
 * thread. Each Fetch copies every mirror file into a temporary directory and publishes a new
 * key-to-stream dictionary with one reference assignment; Stop publishes an empty one, so later
 * requests get 404. The listener thread accepts connections and hands each to the job executer,
 * where ProcessHttpRequest maps the URL to a key and streams the matching temp copy. Dispose
 * raises the exit flag and disposes the listener to end the loop.
 */
using System;

namespace Updater.BusinessRules.SecurityForExchange.BasesDistribution
{
    using System.IO;
    using System.Net;
    using System.ServiceModel;
    using System.Threading;

    using Enterprise.Common;
    using Enterprise.Common.Helpers;
    using Enterprise.Common.Logging;
    using Enterprise.Common.Threading;
    using Enterprise.Common.Threading.SynchronizedCollections;
    using Enterprise.UpdaterFacade.DistributedSourceAddressResolver;

    /// <summary>
    /// Retranslates specified bases using HTTP protocol.
    /// </summary>
    public class BasesRetranslator : IBasesRetranslator,
                                     IDisposable
    {
        private readonly IComponentLogger<BasesDistributionEvents> _componentLogger;
        private readonly string _mirrorDirectory;
        private readonly string _tempMirrorDirectory;
        private readonly IJobExecuter _jobExecuter;
        private readonly Uri _retranslationBasesAddress;
        
        /// <summary>
        /// Created and started on the listener thread, not in the constructor, and disposed by
        /// Dispose.
        /// </summary>
        private HttpListener _httpListener;
        /// <summary>
        /// Null until the first Fetch; it is checked and set under _syncRoot, so only one listener
        /// thread is created.
        /// </summary>
        private Thread _httpRequstProcessingThread;
        private volatile bool _exited;
        /// <summary>
        /// Maps lower-case paths relative to the mirror directory to open streams on their temp
        /// copies; request jobs read it, and ResetBases replaces it whole.
        /// </summary>
        private volatile SynchronizedDictionary<string, FileStream> _bases = new SynchronizedDictionary<string, FileStream>();
        private readonly object _syncRoot = new object();

        public BasesRetranslator(
            IJobExecuter jobExecuter,
            string mirrorDirectory, 
            string tempDirectoryBase,
            IDistributedSourceAddressResolver distributedSourceAddressResolver, 
            IComponentLogger<BasesDistributionEvents> componentLogger)
        {
            _jobExecuter = jobExecuter;
            _mirrorDirectory = mirrorDirectory;
            _tempMirrorDirectory = GetTempMirrorDirectory(tempDirectoryBase);
            _componentLogger = componentLogger;

            // The resolver is given the host localhost; the path of the resulting address is the
            // prefix stripped from request URLs.
            _retranslationBasesAddress = distributedSourceAddressResolver.ResolveAddress("localhost");
        }

        public void Fetch()
        {
            EnsureHttpServerStarted();
            // The copies are made before the swap, so requests are served from the previous set
            // until ResetBases runs.
            var bases = LoadBases();
            ResetBases(bases);

            _componentLogger.Write(BasesDistributionEvents.BasesFetchedForRetranslation);
        }

        public void Stop()
        {
            ResetBases(new SynchronizedDictionary<string, FileStream>());
        }

        public void Dispose()
        {
            // The flag is set before the listener is disposed, so the loop sees it when GetContext
            // returns or fails and breaks instead of dispatching or rethrowing.
            _exited = true;
            this._httpListener.DisposeIfDisposable();
        }

        private SynchronizedDictionary<string, FileStream> LoadBases()
        {
            PathHelper.EnsureDirectoryExists(_mirrorDirectory);
            PathHelper.EnsureDirectoryExists(_tempMirrorDirectory);

            var result = new SynchronizedDictionary<string, FileStream>();
            // The search is recursive, so files in subdirectories are included and their relative
            // paths become keys.
            foreach (var file in Directory.GetFiles(_mirrorDirectory, "*", SearchOption.AllDirectories))
            {
                // Each file gets a unique name in the flat temp directory, so requests are always
                // served from these copies and never from the mirror files themselves.
                var tempPath = Path.Combine(_tempMirrorDirectory, Guid.NewGuid().ToString("N"));
                File.Copy(file, tempPath);

                // The key is the path with the mirror directory prefix removed, lower-cased. For
                // example, mirror C:\mirror\ and file C:\mirror\Sub\A.dat give sub\a.dat. Files
                // that differ only in case share a key, and the later one wins.
                var itemKey = file
                    .Remove(0, _mirrorDirectory.Length)
                    .ToLowerInvariant();
                result[itemKey] = OpenFileStream(tempPath, true);
            }

            return result;
        }

        /// <summary>
        /// FileShare.Delete allows a second read handle to be opened on a file that is already held
        /// with DeleteOnClose, which ProcessHttpRequest does.
        /// </summary>
        private static FileStream OpenFileStream(string filePath, bool deleteOnClose = false) 
            => new FileStream(
                filePath, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Delete, 4096,
                deleteOnClose ? FileOptions.DeleteOnClose : FileOptions.None);

        private static string GetTempMirrorDirectory(string tempDirectoryBase)
        {
            // A trailing separator is appended, giving tempMirror\ under the base directory on
            // Windows.
            return Path.Combine(tempDirectoryBase, "tempMirror" + Path.DirectorySeparatorChar);
        }

        private void EnsureHttpServerStarted()
        {
            lock (_syncRoot)
            {
                if (_httpRequstProcessingThread == null)
                {
                    // The thread is created with default settings, so it is a foreground thread
                    // and keeps the process alive until the loop ends.
                    _httpRequstProcessingThread = new Thread(HttpRequstProcessingCycle);
                    _httpRequstProcessingThread.Start();
                }
            }
        }

        private void HttpRequstProcessingCycle()
        {
            // Runs once per instance, because EnsureHttpServerStarted starts only one thread.
            Guard.CheckTrue(_httpListener == null, "_httpListener is initialized already");
            this._httpListener = new HttpListener();
            
            var httpPrefix = _retranslationBasesAddress.AbsoluteUri;
            // HttpListener prefixes must end with a slash.
            if (!httpPrefix.EndsWith("/"))
                httpPrefix += "/";

            // Replacing localhost with the wildcard host makes the listener accept requests
            // addressed to any host name on that port.
            this._httpListener.Prefixes.Add(httpPrefix.Replace("localhost", "*"));
            this._httpListener.Start();

            while (!_exited)
            {
                HttpListenerContext client;

                try
                {
                    client = _httpListener.GetContext();

                    if (_exited)
                        break;
                }
                catch (HttpListenerException exception)
                {
                    if (_exited)
                        break;

                    // Error code 995 is skipped, and the loop waits for the next request.
                    if (exception.ErrorCode == 995)
                        continue;

                    // All other exceptions are not expected so it is better to throw them immediately.
                    throw;
                }
                
                // Each request runs on the job executer, so a long download does not block
                // accepting the next connection.
                _jobExecuter.Add(() => this.ProcessHttpRequest(client));
            }
        }

        private void ProcessHttpRequest(HttpListenerContext context)
        {
            // for backslashes normalization
            var requestedKey = context.Request.RawUrl.Replace('/', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar);

            // Example on Windows: with address path /bases, RawUrl /bases/Sub/A.dat becomes
            // bases\Sub\A.dat, and Substring(6) gives sub\a.dat, which matches the LoadBases key.
            // A bare /bases trims to 5 characters and gets 404 here.
            if (requestedKey.Length <= this._retranslationBasesAddress.AbsolutePath.Length)
            {
                CompleteRequest(context, 404);
                return;
            }

            var itemKey = requestedKey.Substring(this._retranslationBasesAddress.AbsolutePath.Length).ToLowerInvariant();

            // Unknown keys, and every key after Stop, yield 404.
            if (!_bases.TryGetValue(itemKey, out var item))
            {
                CompleteRequest(context, 404);
                return;
            }

            // A new stream per request gives each download its own position; the stream held in
            // _bases keeps the temp copy on disk.
            using (var file = OpenFileStream(item.Name))
            {
                context.Response.ContentLength64 = file.Length;
                context.Response.ContentType = "application/octet-stream";

                file.CopyTo(context.Response.OutputStream);
            }

            CompleteRequest(context, 200);
        }

        private static void CompleteRequest(HttpListenerContext context, int resultCode)
        {
            context.Response.StatusCode = resultCode;
            // Closing the output stream sends the response and ends the request.
            context.Response.OutputStream.Close();
        }

        private void ResetBases(SynchronizedDictionary<string, FileStream> newBases)
        {
            // The field is volatile, so request jobs on other threads see the new dictionary after
            // this single reference swap.
            _bases = newBases;
            GC.Collect();
        }
    }
}
