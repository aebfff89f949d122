using System; 
using System.IO; 
using System.Net; 
using System.Net.Cache; 
using System.Windows.Forms; 
using System.Globalization; 
using System.Threading; 
using ICSharpCode.SharpZipLib.Zip; 
using System.Collections; 
using System.IO.Packaging;
using GlobalCommon.IO;

namespace Allador.Util 
{ 
    public partial class WebRetriever 
    { 
        public const int MAX_RETRIES = 5; 
        public readonly int MaxStreams = 10; 
        public readonly System.Net.ICredentials Credentials; 
        public readonly Uri RequestUri; 
        public readonly string TargetFilename; 
        internal long DesiredBytesRetrieved = -1;

        #region Public Delegates 
        public delegate void DownloadErrorEvent(object sender, DownloadErrorArgs e); 
        public delegate void DownloadProgressEvent(object sender, DownloadProgressArgs e); 
        #endregion

        #region Other Private Variables
        internal DateTime NoDownloadRequiredOn;
        public bool SkipMetaData;
        #endregion //Other Private Variables

        private readonly System.Collections.Generic.List<WebRetriever_Stream> threads = new System.Collections.Generic.List<WebRetriever_Stream>(); 
        internal bool __UnzipTarget = true; 
        internal bool m_Paused; 
        internal bool m_Canceled; 
        internal bool m_Done; 
        internal SQLiteHelper db; 
        internal FileStream fs; 
        internal FileMetadata mTargetMetadata; 
        internal EventHandler BeforeDownloadEvent; 
        internal EventHandler BeforeUnzipEvent; 
        internal EventHandler AfterUnzipEvent; 
        internal DateTime BeginTime; 
        internal long LastTotalBytesDownloaded; 
        internal int Retries; 
        internal int LastKBps; 
        internal static bool _ForceSingleStream = false; 
        internal DownloadProgressEvent DownloadProgressHandler; 
        internal DownloadErrorEvent DownloadErrorHandler; 
        internal EventHandler DownloadCanceledEvent; 
        internal bool _AddToWebCache = false; 
        internal bool _SaveMetaData = false; 
        internal object _Tag = null; 
        internal static bool _PreventCRCCheck = false;
        public WebRetriever(ICredentials credentials, Uri requestUri, string targetFilename) 
        { 
            Credentials = credentials; 
            RequestUri = requestUri; 
            TargetFilename = targetFilename;

            // ForceSingleStream is static and read only at construction, so changing it later does
            // not affect retrievers that already exist.
            if (ForceSingleStream) 
                MaxStreams = 1;

            GlobalCommon.Logger.Log(string.Format("ALLADOR CLIENT: DOWNLOAD REQUEST FOR URI \"{0}\" AS FILE \"{1}\" WITH {2} MAX WEBRETRIEVAL STREAMS" ,requestUri, targetFilename, MaxStreams)); 
        }

        public WebRetriever(ICredentials credentials, Uri requestUri, string targetFilename, int maxStreams) 
        { 
            Credentials = credentials; 
            RequestUri = requestUri; 
            TargetFilename = targetFilename; 
            MaxStreams = maxStreams; 
            if (ForceSingleStream) 
                MaxStreams = 1;

            GlobalCommon.Logger.Log(string.Format("ALLADOR CLIENT: DOWNLOAD REQUEST FOR URI \"{0}\" AS FILE \"{1}\" WITH {2} MAX WEBRETRIEVAL STREAMS" ,requestUri, targetFilename, MaxStreams)); 
        } 
        public int ThreadCount 
        { 
            get 
            { 
                lock (this) 
                { 
                    return threads.Count; 
                } 
            } 
        } 
        public bool Paused 
        { 
            get 
            { 
                return this.m_Paused; 
            } 
            set 
            { 
                this.m_Paused = value; 
            } 
        } 
        public bool Done 
        { 
            get 
            { 
                return this.m_Done; 
            } 
        } 
        public object Tag 
        { 
            get => _Tag;
            set => _Tag = value;
        }

        public static bool ForceSingleStream
        {
            get => _ForceSingleStream;
            set => _ForceSingleStream = value;
        }

        public static bool PreventCRCCheck
        {
            get => _PreventCRCCheck;
            set => _PreventCRCCheck = value;
        }

        /// <summary>
        /// Does nothing after Cancel. The worker runs through a delegate BeginInvoke on a
        /// thread-pool thread, and AsyncProc completes it.
        /// </summary>
        public void BeginDownload() 
        { 
            lock (this) 
            { 
                if (!m_Canceled) 
                { 
                    this.BeginTime = DateTime.Now;

                    // Start the asynchronous download procedure if it has not been canceled 
                    ThreadStart d = new ThreadStart(this.DownloadWorker); 
                    d.BeginInvoke(new AsyncCallback(WebRetriever.AsyncProc), d); 
                } 
            } 
        } 
        public void Pause() 
        { 
            this.m_Paused = true; 
        }

        public void Resume()
        {
            this.m_Paused = false;
        }

        /// <summary>
        /// Cancel is a no-op once Done is set. Otherwise it raises DownloadCanceled before closing
        /// the database and file stream, so handlers still see the open resources.
        /// </summary>
        public void Cancel() 
        { 
            if (m_Done) 
                return;

            m_Canceled = true;

            if (DownloadCanceledEvent != null) 
                DownloadCanceledEvent(this, new EventArgs());

            Close();
        }

        /// <summary>
        /// Each resource is released in its own try block, so a failure disposing the database
        /// still lets the file stream be flushed and closed. Both fields are nulled even if
        /// disposal throws.
        /// </summary>
        public void Close() 
        { 
            lock (this) 
            { 
                try 
                { 
                    if (db != null) 
                        db.Dispose(); 
                } 
                catch (Exception ex) 
                {
                    GlobalCommon.Logger.Log(ex.ToString());
                }

                db = null;

                try 
                { 
                    if (fs != null) 
                    { 
                        fs.Flush(); 
                        fs.Close(); 
                        fs.Dispose(); 
                    } 
                } 
                catch (Exception ex) 
                {
                    GlobalCommon.Logger.Log(ex.ToString());
                }

                fs = null; 
            } 
        }

        #region Private Functions 
        /// <summary>
        /// A proxy is attached only when the shared proxy settings say so. Proxy credentials are
        /// used only when a username is set, and the logged password is always masked.
        /// </summary>
        private static void InitializeDownloadInfo(HttpWebRequest  httpWR, ICredentials credentials) 
        { 
            if (DalviLin.Net.DefaultWebProxy.UseProxy)
            {
                httpWR.Proxy = string.IsNullOrEmpty(DalviLin.Net.DefaultWebProxy.Username) ? new WebProxy(DalviLin.Net.DefaultWebProxy.Address) : new WebProxy(DalviLin.Net.DefaultWebProxy.Address, false, new string[] { }, DalviLin.Net.DefaultWebProxy.ProxyCredentials);

                GlobalCommon.Logger.Log(string.Format("Proxy: address: {0} domain: {1} username: {2} pwd: {3}",
                    DalviLin.Net.DefaultWebProxy.Address,
                    DalviLin.Net.DefaultWebProxy.Domain,
                    DalviLin.Net.DefaultWebProxy.Username,
                    "********"));
            }
            httpWR.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            // A high per-host limit keeps the ServicePoint default of 2 connections from
            // serializing the parallel range streams.
            httpWR.ServicePoint.ConnectionLimit = 99; // this guarantees this app limits its max number of open HTTP streams to the server 
            // Keep-alive is off, so each request opens and closes its own connection.
            httpWR.KeepAlive = false; 
            if (credentials != null) 
            { 
                httpWR.UseDefaultCredentials = false; 
                httpWR.Credentials = credentials; 
            } 
            else 
                httpWR.UseDefaultCredentials = true; 
            httpWR.AllowAutoRedirect = true; 
            // PreAuthenticate sends credentials on later requests to the same URI without waiting
            // for a 401 challenge.
            httpWR.PreAuthenticate = true; 
        }

        private static string StripWcResourceHeader(Uri uriString)
        {
            // Only the exact text "?wcResource=true" is removed, so the marker in any other
            // position or case stays in the URL.
            return uriString.ToString().Replace("?wcResource=true", "");
        }

        /// <summary>
        /// A missing metadata file (404) leaves metadata null; GetFileInfoWithTimeout itself throws.
        /// </summary>
        public static void GetFileInfo(ICredentials credentials, Uri requestUri, out FileMetadata metadata)
        {
            try
            {
                GetFileInfoWithTimeout(credentials, requestUri, null, out metadata);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                ex.Response.Close();
                metadata = null;
            }
        }

        /// <summary>
        /// GetResponse throws on non-success HTTP statuses, so a missing metadata file surfaces as
        /// a WebException rather than a null result. Metadata stays null only for a success status
        /// other than 200.
        /// </summary>
        public static void GetFileInfoWithTimeout(ICredentials credentials, Uri requestUri, int? timeoutMilliseconds, out FileMetadata metadata)
        {
            metadata = null;

            #region Get Optional Metadata
            HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(FileMetadata.GetMetadataFilename(StripWcResourceHeader(requestUri)));

            if (timeoutMilliseconds.HasValue)
                httpWR.Timeout = timeoutMilliseconds.Value;

            InitializeDownloadInfo(httpWR, credentials);

            using (HttpWebResponse httpWP = (HttpWebResponse)httpWR.GetResponse()) 
            { 
                try 
                { 
                    if (httpWP.StatusCode == HttpStatusCode.OK) 
                    { 
                        using (Stream rsp = httpWP.GetResponseStream()) 
                        { 
                            using (StreamReader sr = new StreamReader(rsp)) 
                            { 
                                metadata = FileMetadata.CreateFromMetadataStr(sr.ReadToEnd());
                                return;
                            } 
                        } 
                    } 
                } 
                finally 
                { 
                    httpWP.Close(); 
                } 
            }
            #endregion //Get Optional Metadata
        }

        /// <summary>
        /// Server metadata is preferred. Without it, the size and date come from a plain GET on the
        /// resource itself.
        /// </summary>
        public static void GetFileInfo(ICredentials credentials, Uri requestUri, out long fileSize, out DateTime modifiedDate, out FileMetadata metadata) 
        {
            GetFileInfo(credentials, requestUri, out metadata);

            if (metadata != null)
            {
                // Use available metadata if present.
                fileSize = metadata.FileSize;
                modifiedDate = metadata.TimeStamp;
            }
            else
            {
                // Use Http response header info if metadata not available.
                HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(StripWcResourceHeader(requestUri));
                InitializeDownloadInfo(httpWR, credentials);

                using (HttpWebResponse httpWP = (HttpWebResponse)httpWR.GetResponse())
                {
                    try
                    {
                        if (httpWP.StatusCode != HttpStatusCode.OK && httpWP.StatusCode != HttpStatusCode.PartialContent)
                            throw new Exception("Expected Status Code HttpStatusCode.OK or HttpStatusCode.PartialContent;  Server Returned " + httpWP.StatusCode);

                        // ContentLength is -1 when the server sends no length header.
                        fileSize = httpWP.ContentLength;
                        try
                        {
                            // The custom header wins over Last-Modified. An unparseable value
                            // falls back to DateTime.MinValue instead of failing the call.
                            modifiedDate = httpWP.Headers["WC-AZ-Last-Modified"] != null ? DateTime.Parse(httpWP.Headers["WC-AZ-Last-Modified"], DateTimeFormatInfo.InvariantInfo) : httpWP.LastModified;
                        }
                        catch
                        {
                            modifiedDate = DateTime.MinValue;
                        }
                    }
                    finally
                    {
                        httpWP.Close();
                    }
                }
            }
        }
        /// <summary>
        /// EndInvoke surfaces any exception from the worker. It is logged and rethrown on the
        /// callback thread, where nothing catches it.
        /// </summary>
        private static void AsyncProc(IAsyncResult ar) 
        { 
            if (ar.IsCompleted) 
            { 
                try 
                { 
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                } 
                catch (Exception e) 
                {
                    GlobalCommon.Logger.Log(e.ToString());
                    throw; 
                } 
            } 
        }

        public event EventHandler BeforeDownload 
        { 
            add 
            { 
                // Every accessor below uses the same lock-free pattern. It retries the combine or
                // remove until no other thread has swapped the delegate in between, so concurrent
                // subscribes are not lost.
                EventHandler prevHandler; 
                EventHandler handler = this.BeforeDownloadEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.BeforeDownloadEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.BeforeDownloadEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.BeforeDownloadEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        public event EventHandler BeforeUnzip 
        { 
            add 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.BeforeUnzipEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.BeforeUnzipEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.BeforeUnzipEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.BeforeUnzipEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        public event EventHandler AfterUnzip 
        { 
            add 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.AfterUnzipEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.AfterUnzipEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.AfterUnzipEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.AfterUnzipEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        /// <summary>
        /// The single-stream path downloads the whole body in one request into TargetFilename
        /// itself, with no temp name. It then checks the checksum, unzips, stamps and caches the
        /// file. Any failure cancels the retriever and raises DownloadError.
        /// </summary>
        private void SingleStreamDownloadWorker() 
        { 
            try 
            { 
                // This request passes through InitializeDownloadInfo, so it gets the same proxy,
                // credentials, cache bypass and keep-alive settings as the metadata requests.
                DalviLin.Net.DefaultWebProxy.Initialize();

                HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(StripWcResourceHeader(RequestUri));
                InitializeDownloadInfo(httpWR, Credentials);

                using (HttpWebResponse httpWP = (HttpWebResponse)httpWR.GetResponse()) 
                { 
                    int totalBytesRead = 0; 
                    try 
                    { 
                        if (httpWP.StatusCode != HttpStatusCode.OK && httpWP.StatusCode != HttpStatusCode.PartialContent)
                            throw new Exception("Expected Status Code HttpStatusCode.OK or HttpStatusCode.PartialContent;  Server Returned " + httpWP.StatusCode); 
                        using (Stream rsp = httpWP.GetResponseStream()) 
                        { 
                            using (Stream output = new FileStream(this.TargetFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) 
                            { 
                                byte[] buffer = new byte[10 * 1024]; 
                                int read;

                                do
                                {
                                    read = rsp.Read(buffer, 0, 10 * 1024);
                                    if (read > 0) 
                                        output.Write(buffer, 0, read); 

                                    // totalBytesRead is an int. Bodies of 2 GB or more overflow
                                    // it, and the value is also passed as the cache size further
                                    // down.
                                    totalBytesRead += read;

                                    if (!m_Canceled && DownloadProgressHandler != null)
                                        DownloadProgressHandler(this, new DownloadProgressArgs(totalBytesRead, 0L, 0, 0, 0, false));

                                } while (read > 0);
                            } 
                        } 
                    } 
                    finally 
                    { 
                        httpWP.Close(); 
                    }

                    lock (this)
                    {
                        if (mTargetMetadata != null)
                        {
                            uint crc; 
                            // The CRC is computed even when PreventCRCCheck is set. Only the
                            // comparison and the cache update are skipped.
                            crc = CRC32.GetCRC(TargetFilename);
                            if (!PreventCRCCheck)
                            {
                                // A mismatch throws inside the lock. The catch below then calls
                                // Cancel, which returns early only if Done is set, and Done is not
                                // yet set here.
                                if (mTargetMetadata.CRC != crc)
                                    throw new Exception("The check sum of file \"" + TargetFilename + "\" is invalid."); 
                                if (this.AddToWebCache) 
                                    WebCache.SetFileCRC(this.TargetFilename, crc.ToString());
                            }
                        }

                        // The extension check ignores case, so "A.ZIP" is unpacked as well.
                        // Unpacking happens before the timestamp and attribute updates below.
                        if (String.Compare(Path.GetExtension(TargetFilename), ".zip", true) == 0 && UnzipTarget)
                            this.Unzip(TargetFilename);
                    }

                    UpdateDownloadTimestamp(); 
                    // The Offline attribute is added to whatever attributes the file already has,
                    // without replacing them.
                    File.SetAttributes(this.TargetFilename, File.GetAttributes(this.TargetFilename) | System.IO.FileAttributes.Offline); 
                    if (this.AddToWebCache) 
                        WebCache.AddFileToCache(this.TargetFilename, totalBytesRead); 
                    this.m_Done = true; 
                    GlobalCommon.Logger.Log("ALLADOR CLIENT: DOWNLOAD FOR " + TargetFilename); 
                    if (!m_Canceled && DownloadProgressHandler != null)
                        DownloadProgressHandler(this, new DownloadProgressArgs(totalBytesRead, totalBytesRead, 0, 0, 0, false)); 

                } 
            } 
            catch (Exception e) 
            {
                GlobalCommon.Logger.Log(e.ToString());
                // Cancel runs before the error handler, so subscribers see DownloadCanceled first
                // and then DownloadError for the same failure.
                Cancel(); 

                if (DownloadErrorHandler != null)
                    DownloadErrorHandler(this, new DownloadErrorArgs(e)); 
            } 
        }

        public bool UnzipTarget 
        { 
            get 
            { 
                return __UnzipTarget; 
            } 
            set 
            { 
                __UnzipTarget = value; 
            } 
        }

        public bool AddToWebCache
        {
            get => _AddToWebCache;
            set => _AddToWebCache = value;
        }

        public bool SaveMetaData
        {
            get => _SaveMetaData;
            set => _SaveMetaData = value;
        }

        private void UpdateRestartFile(string targetFilename, long progress, long fileSize, long unixModTime) 
        { 
            lock (this) 
            { 
                try 
                { 
                    this.db.BeginTransaction();

                    try 
                    { 
                        // Single quotes in the filename are doubled so the value stays inside the
                        // SQL string literal. The numeric values are formatted directly into the
                        // statement.
                        string sql = string.Format("UPDATE ProgressGauge SET BytesDownloaded = {1}, FileSize = {2}, UnixModTime = {3} WHERE Filename = '{0}'", (targetFilename ?? string.Empty).Replace("'", "''"), progress, fileSize, unixModTime);

                        this.db.ExecuteNonQuery(sql);

                        this.db.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        GlobalCommon.Logger.Log(ex.ToString());
                        // A failure to update is logged and rolled back. The outer empty catch
                        // also swallows failures from BeginTransaction, including the case where
                        // db is null, so progress tracking never interrupts the download.
                        this.db.RollbackTransaction();
                    }
                } 
#pragma warning disable 0168 
                catch { } 
#pragma warning restore 0168 
            } 
        }

        /// <summary>
        /// Writes are serialized on this instance because every stream shares one FileStream and
        /// must set Position and Write together. After Close has nulled fs, late writes are dropped
        /// silently.
        /// </summary>
        private void CommitFilestreamBytes(long position, byte[] buffer, int len)
        {
            lock (this)
            {
                if (this.fs != null)
                {
                    fs.Position = position;
                    fs.Write(buffer, 0, len);
                }
            }
        }

        /// <summary>
        /// The child thread is created but not started; BeginProcess starts it. The parent
        /// subscribes to its progress before the child is added to the list under the lock that
        /// ThreadCount reads.
        /// </summary>
        private void AppendNewChildThread(string id, long bytesDownloaded, long rangeStart, long rangeStop)
        {
            WebRetriever_Stream ct = new WebRetriever_Stream(this, this.RequestUri, id, bytesDownloaded, rangeStart, rangeStop);
            ct.ProcessDownloadProgress += new WebRetriever.DownloadProgressEvent(this.ParentDownloadProgress);
            lock (this)
            {
                threads.Add(ct);
            }
        }

        /// <summary>
        /// The root gets a trailing separator so that a sibling such as "C:\\data2" does not count
        /// as inside "C:\\data". The comparison ignores case, matching Windows paths. An empty base
        /// directory means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static void SharedFileCopy(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = input.Read(buffer, 0, 4096)) > 0)
                output.Write(buffer, 0, read);
        }

        public static void Unzip(string filename, DownloadProgressEvent downloadProgressEvent)
        {
            Unzip(filename, downloadProgressEvent, false);
        }

        /// <summary>
        /// A throwaway instance carries the progress handler and cache flag. Null URI and
        /// credentials are fine here because Unzip never touches the network.
        /// </summary>
        public static void Unzip(string filename, DownloadProgressEvent downloadProgressEvent, bool addToWebCache)
        {
            WebRetriever web;
            web = new WebRetriever(null, null, null); 
            web.AddToWebCache = addToWebCache;

            web.DownloadProgress += downloadProgressEvent;
            web.Unzip(filename);
        }

        /// <summary>
        /// Returns false if any non-metadata entry of a non-empty package is missing on disk or
        /// resolves outside the root. An empty zip file counts as verified.
        /// </summary>
        public static bool VerifyUnzippedFiles(string zipFilename)
        {
            using (System.IO.FileStream zipFs = new System.IO.FileStream(zipFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) 
            { 
                if (zipFs.Length > 0) 
                { 
                    string parentDir = Path.GetDirectoryName(zipFilename); 
                    using (ZipPackage z = (ZipPackage)ZipPackage.Open(zipFs))
                    {
                        foreach (PackagePart packagePart in z.GetParts())
                        {
                            // Entries are resolved against the parent of the zip's directory, the
                            // same root Unzip extracts into. The resource root prefix is mapped to
                            // a backslash and leading backslashes are trimmed so the result is
                            // relative.
                            string targetFilename = Paths.ExpandPath(Path.GetDirectoryName(parentDir), System.Web.HttpUtility.UrlDecode(packagePart.Uri.ToString()).Replace(TranslationPrefixes.PackageResourceRoot, "\\").TrimStart('\\'));
                            // Skip .orbmetadata files
                            if (String.Compare(AlladorFileExtension.Metadata, Path.GetExtension(targetFilename), true) == 0)
                                continue;

                            if (!IsInsideFolder(Path.GetDirectoryName(parentDir), targetFilename))
                                return false;

                            if (!File.Exists(targetFilename))
                                return false; // found a bad file...not OK
                        }
                    }
                } 
            }
            return true; // all files in zip are OK
        }

        /// <summary>
        /// This lock is taken on the type, so at most one unzip runs at a time across all
        /// WebRetriever instances. It also covers the WebCache BeginUpdate/EndUpdate pair.
        /// </summary>
        private void Unzip(string filename) 
        { 
            lock (typeof(WebRetriever)) 
            { 
                if (BeforeUnzipEvent != null) 
                    BeforeUnzipEvent(this, new EventArgs()); 
                try 
                { 
                    // One stamp tags every cache entry touched by this unzip, whether the file was
                    // extracted or skipped as already current.
                    Guid downloadStamp = Guid.NewGuid(); 
                    if (AddToWebCache)
                    {
                        WebCache.BeginUpdate();
                        // Trailing '$' characters are trimmed before the package itself is
                        // recorded in the cache.
                        WebCache.AddFileToCache(filename.TrimEnd('$'), downloadStamp, 0);
                    }
                    try 
                    { 
                        string parentDir = Path.GetDirectoryName(filename); 
                        Hashtable metaData = new Hashtable(); 
                        using (ZipPackage z = (ZipPackage)ZipPackage.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Store the orbmetadata files in a hashtable to speed up the intial extraction process.
                            string zipPackageRelPath = string.Empty;
                            // Using a hashtable will avoid an Order(n^2) operation on a large number of
                            int totalFileCount = 0;
                            // The first pass counts every part and collects the metadata lines
                            // into a hashtable keyed by lower-cased relative path. The second pass
                            // can then look each file up in constant time instead of rescanning
                            // the package.
                            foreach (PackagePart packagePart in z.GetParts())
                            {
                                // totalFileCount includes metadata parts, but the second pass
                                // skips them without counting. The percentage reported during
                                // extraction can therefore end below 100 until the final report of
                                // 100.
                                totalFileCount++;
                                string fn = Path.GetFileName(System.Web.HttpUtility.UrlDecode(packagePart.Uri.ToString()));

                                if (String.Compare(AlladorFileExtension.Metadata, Path.GetExtension(fn), true) == 0)
                                {
                                    // Get relative path of directory of file
                                    zipPackageRelPath = Path.GetDirectoryName(packagePart.Uri.ToString()).TrimStart('\\').ToLower() + "\\";
                                    using (Stream stream = packagePart.GetStream(FileMode.Open, FileAccess.Read))
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        string content = reader.ReadToEnd();
                                        if (content.Length > 0)
                                        {
                                            // Must replicate file-specific metadata editing from FileMetaData class. See LAX-1232 for more info.
                                            string[] s = content.Replace("commondata=", "common=").Replace("userdata=", "common=").Split('\n');
                                            // Add lines to meta data hashtable
                                            foreach (string str in s)
                                            {
                                                string[] keyVal = str.Split('|');
                                                // Only lines with exactly one '|' are kept. A later
                                                // line with the same key replaces an earlier one.
                                                if (keyVal.Length == 2) 
                                                    metaData[keyVal[0].ToLower()] = keyVal[1]; ;
                                            }
                                        }
                                    }

                                }
                            }
                            // First iteration is to find out info on the zip package
                            int fileCount = 0;
                            // Second iteration to extract the files
                            foreach (PackagePart packagePart in z.GetParts())
                            {
                                // Note: Psuedo-Uri escaped characters, such as %5B, must be unescaped for the Filesytem.
                                string targetFilename = Paths.ExpandPath(Path.GetDirectoryName(parentDir), System.Web.HttpUtility.UrlDecode(packagePart.Uri.ToString()).Replace(TranslationPrefixes.PackageResourceRoot, "\\").TrimStart('\\'));

                                // Skip .orbmetadata files
                                if (String.Compare(AlladorFileExtension.Metadata, Path.GetExtension(targetFilename), true) == 0)
                                    continue;

                                // An entry whose decoded path resolves outside the extraction root
                                // aborts the whole unzip. Files already extracted before it stay
                                // in place.
                                if (!IsInsideFolder(Path.GetDirectoryName(parentDir), targetFilename))
                                    throw new IOException(String.Format("Package entry '{0}' resolves outside the extraction folder.", packagePart.Uri));

                                // Make the target work dir relative path for later use.
                                string targetRelPath = Paths.ExtractRelativePath(parentDir, targetFilename);
                                // Compare a non case sensitive version of the key.
                                string metadataStr = (string)metaData[zipPackageRelPath + targetRelPath.ToLower()];
                                FileMetadata targetMetadata = metadataStr != null ? FileMetadata.CreateFromMetadataStr(metadataStr) : null;

                                if (DownloadProgressHandler != null)
                                    DownloadProgressHandler(this, new DownloadProgressArgs(Path.GetFileName(targetFilename), Convert.ToInt32(Math.Truncate((Convert.ToDouble(fileCount) / Convert.ToDouble(totalFileCount) * 100)))));

                                // See if the metafile metadata CRC and TimeStamp are different from the existing target file. If the file is deemed valid according to the metadata, it will be skipped. An invalid file triggers a potential replace event at the end of the file extraction code.
                                if (File.Exists(targetFilename))
                                {
                                    // Generate metadata from existing target file
                                    FileMetadata fileData = FileMetadata.CreateFromFile(targetFilename);
                                    bool metadataMatches = true;

                                    // A cached checksum that differs from the file on disk forces
                                    // re-extraction. A missing cache entry (null) does not force
                                    // it.
                                    if (AddToWebCache && !PreventCRCCheck)
                                    {
                                        string crcString = WebCache.GetFileCRC(targetFilename);
                                        if (crcString != null && crcString != fileData.CRC.ToString())
                                            metadataMatches = false;
                                    }

                                    // Compare the metadata of the file to the metadata present in the metadata file and skip the file if the data matches
                                    if (metadataMatches && FileMetadata.CompareMetadata(fileData, targetMetadata) != FileMetadataComparison.PreferServer)
                                    {
                                        if (AddToWebCache)
                                            WebCache.AddFileToCache(targetFilename, downloadStamp,0);
                                        // Skipped files still advance fileCount, but no progress
                                        // event is raised for them here beyond the one reported
                                        // before the check.
                                        fileCount++;
                                        continue;
                                    }
                                }

                                // Existing file path is invalid. Extract file from zip.
                                using (Stream zipStream = packagePart.GetStream(FileMode.Open, FileAccess.Read))
                                {
                                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(targetFilename));
                                    using (Stream output = new FileStream(targetFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.None, (10 * 1024)))
                                    {
                                        SharedFileCopy(zipStream, output);
                                        if (AddToWebCache)
                                            WebCache.AddFileToCache(targetFilename, downloadStamp, (int)zipStream.Length);
                                    }
                                }

                                // The last-write time is set after the output stream is disposed.
                                // Setting it while the file is open could be overwritten when the
                                // stream closes.
                                if (targetMetadata != null)
                                    FileMetadata.SetLastWriteTime(targetFilename, targetMetadata.TimeStamp);

                                ++fileCount;

                                if (DownloadProgressHandler != null)
                                    DownloadProgressHandler(this, new DownloadProgressArgs(Path.GetFileName(targetFilename), Convert.ToInt32(Math.Truncate((Convert.ToDouble(fileCount) / Convert.ToDouble(totalFileCount) * 100)))));

                            }
                        }
                        if (DownloadProgressHandler != null)
                            DownloadProgressHandler(this, new DownloadProgressArgs("", 100));
                    }
                    catch (Exception ex)
                    {
                        GlobalCommon.Logger.Log(ex.Message);
                        // Only the message is logged before rethrowing. The finally blocks still
                        // end the cache update and raise AfterUnzip, even on failure.
                        throw;
                    }
                    finally 
                    { 
                        if (AddToWebCache)
                            WebCache.EndUpdate();
                    } 
                } 
                finally 
                { 
                    if (AfterUnzipEvent != null) AfterUnzipEvent(this, new EventArgs()); 
                } 
            } 
        } 
        
        private bool Finish() 
        { 
            lock (this) 
            { 
                if (fs != null) 
                { 
                    // Close resources
                    Close();

                    // Move the temporary file and meta file to their final names if possible 
                    try 
                    { 
                        
                        // Recalculate the CRC value for temp file and verify it matches the expected one
                        if (mTargetMetadata != null)
                        {
                            uint crc;
                            // The checksum is computed over the temp file, not the final name,
                            // because the move happens only after verification and after
                            // unzipping.
                            crc = CRC32.GetCRC(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension));
                            if (!PreventCRCCheck)
                            {
                                if (mTargetMetadata.CRC != crc) 
                                {
                                    // Any previous faulted copy is deleted first so that the move
                                    // of the bad temp file into the faulted name cannot fail on an
                                    // existing destination.
                                    File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemFaultedTempExtension));
                                    File.Move(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension), Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemFaultedTempExtension));

                                    File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension) + TranslationPrefixes.ObjectInfoMetaExtension);
                                    File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension) + TranslationPrefixes.ObjectMetaExtension);
                                    
                                    throw new Exception(String.Format("Target file '{0}' was invalid on download.", TargetFilename)); 
                                }
                                else
                                    if (AddToWebCache) 
                                        WebCache.SetFileCRC(TargetFilename, crc.ToString());
                            }

                            if (this.SaveMetaData)
                            {
                                try
                                {
                                    using (StreamWriter sw = new StreamWriter(FileMetadata.GetMetadataFilename(TargetFilename), false))
                                        sw.Write(this.mTargetMetadata.ToString());
                                }
#pragma warning disable 0168
                                catch { }
#pragma warning restore 0168
                            }

                            if (this.AddToWebCache)
                                WebCache.AddFileToCache(TargetFilename, (int)this.mTargetMetadata.FileSize);
                        }

                        // A zip is unpacked while it still has its temp name. Unzip resolves entry
                        // paths against the directory holding the zip, not against the zip's own
                        // name, so the temp suffix does not change where the files land.
                        if (String.Compare(Path.GetExtension(TargetFilename), ".zip", true) == 0 && UnzipTarget)
                            this.Unzip(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension));

                        // This move follows the unzip. A zip that fails to unpack therefore stays
                        // under its temp name and is reported through DownloadErrorHandler.
                        // The existing target is deleted only now, after verification, because
                        // File.Move fails when the destination already exists.
                        if (File.Exists(TargetFilename))
                            File.Delete(TargetFilename);
                        File.Move(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension), TargetFilename);
                        File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension) + TranslationPrefixes.ObjectInfoMetaExtension);
                        File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension) + TranslationPrefixes.ObjectMetaExtension);
                    }
                    catch (Exception ex2)
                    {
                        if (DownloadErrorHandler != null) 
                            DownloadErrorHandler(this, new DownloadErrorArgs(ex2)); 
                        // Done is set even on failure so that callers polling Done stop waiting.
                        // Callers must tell success from failure through DownloadError.
                        this.m_Done = true; 
                        GlobalCommon.Logger.Log(ex2.ToString()); 
                        return false;
                    } 
                } 

                // assert: TargetFilename exists, but in a non-final state

                // HANDLE CASE WHERE W HAVE NOTHING TO DOWNLOAD...VERIFY FILE IS VALID, GENERATE META-DATA AND FINALIZE.
                try
                {
                    // Delete metadata file of the temp file
                    string w1 = Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension);
                    string w2 = FileMetadata.GetMetadataFilename(w1);
                    if (File.Exists(w2)) File.Delete(w2);
                }
#pragma warning disable 0168
                catch { }
#pragma warning restore 0168

                try
                {
                    if (mTargetMetadata != null)
                    {
                        uint crc;
                        // In the second phase the checksum is taken from TargetFilename. This also
                        // runs after a successful first phase, so a freshly moved file is hashed a
                        // second time.
                        crc = CRC32.GetCRC(TargetFilename);

                        if (!PreventCRCCheck)
                        {

                            if (mTargetMetadata.CRC != crc)
                            {
                                File.Delete(Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemFaultedTempExtension));
                                // The mismatching file is moved aside to the faulted name rather
                                // than deleted, so TargetFilename no longer exists once the
                                // exception is raised.
                                File.Move(TargetFilename, Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemFaultedTempExtension));

                                 throw new Exception(String.Format("Target file '{0}' was invalid on download.", TargetFilename)); 
                            }
                            
                            // File Was downloaded without CRC issue
                            if (this.AddToWebCache) 
                                WebCache.SetFileCRC(TargetFilename, crc.ToString());
                        }

                        if (this.AddToWebCache) 
                            WebCache.AddFileToCache(TargetFilename,(int)this.mTargetMetadata.FileSize);

                    }
                    else
                    {
                        if (AddToWebCache)
                        {
                            long fileSize;
                            // Without metadata the cached size comes from the file on disk. It is
                            // cast to int, so a file over 2 GB would wrap to a negative size.
                            using (FileStream stmFile = new FileStream(TargetFilename, FileMode.Open, FileAccess.Read))
                                fileSize = stmFile.Length;
                            WebCache.AddFileToCache(TargetFilename, (int)fileSize);
                        }
                    }

                    // The timestamp and the Offline attribute are applied last, after the checksum
                    // has passed. A file that fails verification keeps the timestamp it was
                    // written with.
                    UpdateDownloadTimestamp(); // This is updating the file timestamp to what is on the server.

                    File.SetAttributes(this.TargetFilename, File.GetAttributes(this.TargetFilename) | System.IO.FileAttributes.Offline);

                    this.m_Done = true;
                }
                catch (Exception ex)
                {
                    if (DownloadErrorHandler != null)
                        DownloadErrorHandler(this, new DownloadErrorArgs(ex));
                    this.m_Done = true;
                    return false;
                } 
                return true;
            } 
        }

        public event DownloadProgressEvent DownloadProgress 
        { 
            add 
            { 
                DownloadProgressEvent prevHandler; 
                DownloadProgressEvent handler = this.DownloadProgressHandler;

                do 
                { 
                    prevHandler = handler;
                    DownloadProgressEvent newHandler = (DownloadProgressEvent)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<DownloadProgressEvent>(ref this.DownloadProgressHandler, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                DownloadProgressEvent prevHandler; 
                DownloadProgressEvent handler = this.DownloadProgressHandler; 
                do 
                { 
                    prevHandler = handler; 
                    DownloadProgressEvent newHandler = (DownloadProgressEvent)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<DownloadProgressEvent>(ref this.DownloadProgressHandler, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        public event DownloadErrorEvent DownloadError 
        { 
            add 
            { 
                DownloadErrorEvent prevHandler; 
                DownloadErrorEvent handler = this.DownloadErrorHandler; 
                do 
                { 
                    prevHandler = handler; 
                    DownloadErrorEvent newHandler = (DownloadErrorEvent)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<DownloadErrorEvent>(ref this.DownloadErrorHandler, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                DownloadErrorEvent prevHandler; 
                DownloadErrorEvent handler = this.DownloadErrorHandler; 
                do 
                { 
                    prevHandler = handler; 
                    DownloadErrorEvent newHandler = (DownloadErrorEvent)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<DownloadErrorEvent>(ref this.DownloadErrorHandler, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        public event EventHandler DownloadCanceled 
        { 
            add 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.DownloadCanceledEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.DownloadCanceledEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
            remove 
            { 
                EventHandler prevHandler; 
                EventHandler handler = this.DownloadCanceledEvent; 
                do 
                { 
                    prevHandler = handler; 
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value); 
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.DownloadCanceledEvent, newHandler, prevHandler); 
                } 
                while (handler != prevHandler); 
            } 
        }

        private void UpdateDownloadTimestamp()
        {
            if (mTargetMetadata != null && File.Exists(TargetFilename))
                FileMetadata.SetLastWriteTime(TargetFilename, mTargetMetadata.TimeStamp);
        }
        #endregion

        #region Nested type: DownloadErrorArgs

        public class DownloadErrorArgs 
        { 
            public readonly Exception Exception; 
            public DownloadErrorArgs(Exception ex) 
            { 
                this.Exception = ex; 
            } 
        }

        #endregion

        #region Nested type: DownloadProgressArgs

        public class DownloadProgressArgs 
        { 
            public readonly long BytesRetrieved; 
            public readonly long TotalBytes;

            public readonly int Retries; 
            public readonly int PercentDownloaded; 
            public readonly int KBps; 
            public readonly int MaxKBps; 
            public readonly TimeSpan EstimatedTimeRemaining;

            public readonly bool NoDownloadRequired;

            public readonly string UnzippingFile;
            public readonly int UnzipPercent;

            public DownloadProgressArgs(long bytesRetrieved, long totalBytes, int retries, int kbps, int maxkbps, bool noDownloadRequired) 
            { 
                this.BytesRetrieved = bytesRetrieved; 
                this.TotalBytes = totalBytes;

                    // The percentage is rounded, not truncated, so 99.6% rounds to 100. The next
                    // step caps it at 99 until every byte has arrived, for example 995 of 1000
                    // bytes reports 99.
                    this.PercentDownloaded = this.TotalBytes > 0 ? System.Convert.ToInt32(System.Convert.ToDouble(bytesRetrieved) / System.Convert.ToDouble(this.TotalBytes) * 100) : 0;

                    if (this.PercentDownloaded == 100 && this.BytesRetrieved < this.TotalBytes)
                        this.PercentDownloaded = 99;

                this.Retries = retries; 
                this.KBps = kbps; 
                this.MaxKBps = maxkbps; 
                try 
                { 
                    // The estimate is zero once complete or when the speed is unknown. For
                    // example, 2 MB left at 512 KBps gives 4 seconds.
                    this.EstimatedTimeRemaining = (this.BytesRetrieved >= this.TotalBytes || this.KBps == 0) ? TimeSpan.Zero : TimeSpan.FromSeconds(System.Convert.ToDouble(this.TotalBytes - this.BytesRetrieved) / System.Convert.ToDouble(this.KBps * 1024)); 
                    
                } 
                catch { this.EstimatedTimeRemaining = TimeSpan.Zero; } 
                this.NoDownloadRequired = noDownloadRequired; 
            }

            /// <summary>
            /// Unzip progress uses this constructor, which leaves all byte-count fields at zero.
            /// </summary>
            public DownloadProgressArgs(string unzippingFile, int unzipPercent) 
            { 
                this.UnzippingFile = unzippingFile; 
                this.UnzipPercent = unzipPercent; 
            }
        }

        #endregion

        #region Nested type: WebRetriever_Stream

        private partial class WebRetriever_Stream 
        { 
            internal long bytesDownloaded; 
            internal int retries; 
            internal readonly WebRetriever Parent; 
            internal readonly Uri RequestUri; 
            internal readonly string ID; 
            internal readonly long RangeStart; 
            internal readonly long RangeStop; 
            internal readonly Thread T; 
            internal WebRetriever.DownloadProgressEvent WebRetriever_StreamDownloadProgressEvent;

            /// <summary>
            /// The worker thread is a background thread, so it does not keep the process alive at
            /// exit. It is created here but runs only after BeginProcess.
            /// </summary>
            public WebRetriever_Stream(WebRetriever parent, Uri requestUri, string id, long BytesDownloaded, long rangeStart, long rangeStop) 
            { 
                this.Parent = parent; 
                this.RequestUri = requestUri; 
                this.ID = id; 
                this.bytesDownloaded = BytesDownloaded; 
                this.RangeStart = rangeStart; 
                this.RangeStop = rangeStop;

                ThreadStart threadStart = new ThreadStart(this.ProcessRequest); 
                Thread thread = new Thread(threadStart); 
                thread.IsBackground = true; 
                this.T = thread; 
            }

            public long BytesDownloaded 
            { 
                get 
                { 
                    lock (this) 
                    { 
                        return this.bytesDownloaded; 
                    } 
                } 
            }

            public int Retries 
            { 
                get 
                { 
                    lock (this) 
                    { 
                        return this.retries; 
                    } 
                } 
            }

            public long SegmentStart 
            { 
                get 
                { 
                    return this.RangeStart; 
                } 
            }

            public long SegmentStop 
            { 
                get 
                { 
                    return this.RangeStop; 
                } 
            }

            public event DownloadProgressEvent ProcessDownloadProgress 
            { 
                add 
                { 
                    DownloadProgressEvent prevHandler; 
                    DownloadProgressEvent handler = this.WebRetriever_StreamDownloadProgressEvent; 
                    do 
                    { 
                        prevHandler = handler; 
                        DownloadProgressEvent newHandler = (DownloadProgressEvent)Delegate.Combine(prevHandler, value); 
                        handler = Interlocked.CompareExchange<DownloadProgressEvent>(ref this.WebRetriever_StreamDownloadProgressEvent, newHandler, prevHandler); 
                    } 
                    while (handler != prevHandler); 
                } 
                remove 
                { 
                    DownloadProgressEvent prevHandler; 
                    DownloadProgressEvent handler = this.WebRetriever_StreamDownloadProgressEvent; 
                    do 
                    { 
                        prevHandler = handler; 
                        DownloadProgressEvent newHandler = (DownloadProgressEvent)Delegate.Remove(prevHandler, value); 
                        handler = Interlocked.CompareExchange<DownloadProgressEvent>(ref this.WebRetriever_StreamDownloadProgressEvent, newHandler, prevHandler); 
                    } 
                    while (handler != prevHandler); 
                } 
            }

            public void BeginProcess() 
            { 
                this.T.Start(); 
            } 
        } 
        #endregion 
    } 
}
