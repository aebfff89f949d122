using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Threading;
using GlobalCommon.IO;

namespace Allador.Util
{
    public partial class WebRetriever
    {
        /// <summary>
        /// A file is split so that each stream gets at least this many bytes.
        /// </summary>
        internal const long MIN_STREAM_BYTES = 64 * 1024;

        /// <summary>
        /// Without server metadata the size is unknown, so the file comes whole through
        /// SingleStreamDownloadWorker. Otherwise each stream fetches its range of the file into the
        /// temp file and keeps its progress in the restart file beside it, so that a later
        /// retriever of the same target resumes where this one stopped. A target that already
        /// matches the metadata is only checked and stamped by Finish.
        /// </summary>
        private void DownloadWorker()
        {
            try
            {
                if (BeforeDownloadEvent != null)
                    BeforeDownloadEvent(this, new EventArgs());

                DalviLin.Net.DefaultWebProxy.Initialize();

                if (!SkipMetaData)
                {
                    try
                    {
                        GetFileInfo(Credentials, RequestUri, out mTargetMetadata);
                    }
                    catch (WebException)
                    {
                        // The server has no metadata for this file
                        mTargetMetadata = null;
                    }
                }

                if (mTargetMetadata == null)
                {
                    SingleStreamDownloadWorker();
                    return;
                }

                DesiredBytesRetrieved = mTargetMetadata.FileSize;

                if (File.Exists(TargetFilename) && FileMetadata.CompareMetadata(FileMetadata.CreateFromFile(TargetFilename), mTargetMetadata) == FileMetadataComparison.Same)
                    NoDownloadRequiredOn = DateTime.Now;
                else
                {
                    StartStreams();

                    foreach (WebRetriever_Stream stream in threads.ToArray())
                        stream.T.Join();

                    if (m_Canceled)
                        return;

                    foreach (WebRetriever_Stream stream in threads)
                    {
                        if (!stream.Complete)
                            throw stream.Error ?? new IOException("The download of \"" + TargetFilename + "\" stopped before its end.");
                    }
                }

                bool finished = Finish();

                // The queue takes a progress report from a finished retriever as its completion;
                // a failed Finish has reported its error and returns false.
                if (finished && m_Done && !m_Canceled && File.Exists(TargetFilename) && DownloadProgressHandler != null)
                    DownloadProgressHandler(this, new DownloadProgressArgs(DesiredBytesRetrieved, DesiredBytesRetrieved, Retries, LastKBps, LastKBps, NoDownloadRequiredOn != DateTime.MinValue));
            }
            catch (Exception e)
            {
                GlobalCommon.Logger.Log(e.ToString());
                Cancel();

                if (DownloadErrorHandler != null)
                    DownloadErrorHandler(this, new DownloadErrorArgs(e));
            }
        }

        /// <summary>
        /// The restart file is kept only while its segments are of the same server file, known by
        /// its size and time; otherwise the partial file starts over.
        /// </summary>
        private void StartStreams()
        {
            string tempFilename = Path.ChangeExtension(TargetFilename, Path.GetExtension(TargetFilename) + TranslationPrefixes.ItemTempExtension);
            long unixModTime = (long)(FileMetadata.LocalToUTC(mTargetMetadata.TimeStamp) - new DateTime(1970, 1, 1)).TotalSeconds;

            lock (this)
            {
                if (m_Canceled)
                    return;

                db = new SQLiteHelper(tempFilename + TranslationPrefixes.ObjectInfoMetaExtension);
                if (!db.TableExists("ProgressGauge"))
                    db.ExecuteNonQuery("CREATE TABLE ProgressGauge (Filename VARCHAR PRIMARY KEY NOT NULL, RangeStart INTEGER, RangeStop INTEGER, BytesDownloaded INTEGER, FileSize INTEGER, UnixModTime INTEGER)");

                if (!File.Exists(tempFilename) || Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM ProgressGauge WHERE FileSize <> ? OR UnixModTime <> ?", DesiredBytesRetrieved, unixModTime)) > 0)
                    db.ExecuteNonQuery("DELETE FROM ProgressGauge");

                fs = new FileStream(tempFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                if (Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM ProgressGauge")) == 0)
                {
                    fs.SetLength(DesiredBytesRetrieved);

                    long streams = Math.Max(1, Math.Min(MaxStreams, DesiredBytesRetrieved / MIN_STREAM_BYTES));
                    for (long i = 0; i < streams; i++)
                        db.ExecuteNonQuery("INSERT INTO ProgressGauge (Filename, RangeStart, RangeStop, BytesDownloaded, FileSize, UnixModTime) VALUES (?, ?, ?, 0, ?, ?)",
                            i.ToString(), DesiredBytesRetrieved * i / streams, DesiredBytesRetrieved * (i + 1) / streams - 1, DesiredBytesRetrieved, unixModTime);
                }

                using (IDataReader reader = db.ExecuteReader("SELECT Filename, BytesDownloaded, RangeStart, RangeStop FROM ProgressGauge ORDER BY RangeStart"))
                {
                    while (reader.Read())
                        AppendNewChildThread(reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2), reader.GetInt64(3));
                }

                LastTotalBytesDownloaded = TotalBytesDownloaded();
                foreach (WebRetriever_Stream stream in threads)
                    stream.BeginProcess();
            }
        }

        private long TotalBytesDownloaded()
        {
            long total = 0;
            lock (this)
            {
                foreach (WebRetriever_Stream stream in threads)
                    total += stream.BytesDownloaded;
            }
            return total;
        }

        /// <summary>
        /// Sums the streams into one report for the whole file. The rate counts only the bytes of
        /// this run; the highest rate so far is kept in LastKBps.
        /// </summary>
        private void ParentDownloadProgress(object sender, DownloadProgressArgs e)
        {
            long total = TotalBytesDownloaded();
            int retries = 0;
            lock (this)
            {
                foreach (WebRetriever_Stream stream in threads)
                    retries += stream.Retries;
                Retries = retries;
            }

            double seconds = (DateTime.Now - BeginTime).TotalSeconds;
            int kbps = seconds > 0 ? (int)((total - LastTotalBytesDownloaded) / 1024 / seconds) : 0;
            LastKBps = Math.Max(LastKBps, kbps);

            if (!m_Canceled && DownloadProgressHandler != null)
                DownloadProgressHandler(this, new DownloadProgressArgs(total, DesiredBytesRetrieved, retries, kbps, LastKBps, false));
        }

        private partial class WebRetriever_Stream
        {
            internal Exception Error;

            public bool Complete
            {
                get
                {
                    return RangeStart + BytesDownloaded > RangeStop;
                }
            }

            /// <summary>
            /// Asks for the rest of its range until it has it all, starting over after a failure
            /// up to MAX_RETRIES times. Every block is written at its place in the file before the
            /// restart file records it.
            /// </summary>
            public void ProcessRequest()
            {
                byte[] buffer = new byte[10 * 1024];
                long unixModTime = (long)(FileMetadata.LocalToUTC(Parent.mTargetMetadata.TimeStamp) - new DateTime(1970, 1, 1)).TotalSeconds;

                while (!Complete && !Parent.m_Canceled)
                {
                    try
                    {
                        HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(StripWcResourceHeader(RequestUri));
                        InitializeDownloadInfo(httpWR, Parent.Credentials);
                        httpWR.AddRange(RangeStart + BytesDownloaded, RangeStop);

                        using (HttpWebResponse httpWP = (HttpWebResponse)httpWR.GetResponse())
                        {
                            // A server that ignores ranges sends the whole file, which serves only a
                            // stream that starts at the beginning.
                            if (httpWP.StatusCode != HttpStatusCode.PartialContent && !(httpWP.StatusCode == HttpStatusCode.OK && RangeStart + BytesDownloaded == 0))
                                throw new Exception("Expected Status Code HttpStatusCode.PartialContent;  Server Returned " + httpWP.StatusCode);

                            using (Stream rsp = httpWP.GetResponseStream())
                            {
                                int read;
                                while (!Complete && !Parent.m_Canceled && (read = rsp.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    read = (int)Math.Min(read, RangeStop + 1 - RangeStart - BytesDownloaded);
                                    Parent.CommitFilestreamBytes(RangeStart + BytesDownloaded, buffer, read);
                                    lock (this)
                                        bytesDownloaded += read;
                                    Parent.UpdateRestartFile(ID, BytesDownloaded, Parent.DesiredBytesRetrieved, unixModTime);

                                    if (WebRetriever_StreamDownloadProgressEvent != null)
                                        WebRetriever_StreamDownloadProgressEvent(this, new DownloadProgressArgs(BytesDownloaded, RangeStop + 1 - RangeStart, Retries, 0, 0, false));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalCommon.Logger.Log(e.ToString());
                        Error = e;
                        lock (this)
                            retries++;
                        if (Retries > MAX_RETRIES)
                            return;
                        Thread.Sleep(1000 * Retries);
                    }
                }
            }
        }
    }
}
