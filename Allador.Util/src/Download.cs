/*
 * Queues content download requests, runs them one at a time through a WebRetriever on background
 * workers, and passes status to callbacks registered per content path. RequestContent registers a
 * callback under the lower-cased path and adds or escalates a ContentRequest; the request worker
 * sorts the queue and starts the head request, pre-empting the active one when a new critical
 * request arrives. Retriever events push object-array status records onto a shared queue that a
 * status worker drains, calling handlers and, on completion or error, dropping them and waking the
 * completion worker to start the next request. Before a download begins, content may be copied
 * from a local disc image instead. ContentServers supplies rotating server addresses for the
 * request URIs.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Allador.Util
{
  /// <summary>
  /// Static queue shared by all callers: the requests list guards the queue and currentRetriever,
  /// statusQueue guards status records, and handlers guards the callback table; each is locked on
  /// its own instance.
  /// </summary>
  public static class ContentRequestQueue
  {
    /// <summary>
    /// Set once under the type lock in Initialize; the collections and wait handles below stay null
    /// until the first RequestContent call.
    /// </summary>
    internal static bool initialized;
    /// <summary>
    /// Pending requests only; the request being downloaded is removed from this list and is
    /// reachable through currentRetriever.Tag.
    /// </summary>
    internal static List<ContentRequest> requests;
    /// <summary>
    /// Status records: element 0 is a RetrievalStatus, 1 the content source, 2 the content path,
    /// then either an exception (Error), nothing (Completed) or eight progress values (InProgress).
    /// </summary>
    internal static Queue<object[]> statusQueue;
    /// <summary>
    /// The three signals are auto-reset, so several Set calls before a wait wake the waiting worker
    /// only once.
    /// </summary>
    internal static EventWaitHandle requestSignal;
    internal static EventWaitHandle statusSignal;
    internal static EventWaitHandle completionSignal;
    /// <summary>
    /// At most one active retriever; while it is non-null ProcessNextRequest starts nothing unless
    /// a critical request pre-empts it.
    /// </summary>
    internal static WebRetriever currentRetriever;
    internal static PropertyChangedEventHandler propertyChanged;
    internal static string shareAccelerator;
    internal static string httpAccelerator;
    /// <summary>
    /// Makes LockUI and UnlockUI idempotent; locks do not nest, so one UnlockUI releases any number
    /// of earlier LockUI calls.
    /// </summary>
    internal static bool uiLocked;
    /// <summary>
    /// Maps a lower-cased content path to a List&lt;RequestHandler&gt;; the entry is removed once a
    /// Completed or Error record for that path is dispatched.
    /// </summary>
    internal static Hashtable handlers;
    /// <summary>
    /// While above zero, RequestContent queues without waking the request worker; EndUpdate sends
    /// the wake-up.
    /// </summary>
    internal static int updateCount;

    /// <summary>
    /// The check runs inside the type lock, so concurrent first callers create the collections and
    /// start the workers exactly once.
    /// </summary>
    private static void Initialize()
    {
      lock (typeof(ContentRequestQueue))
      {
        if (!initialized)
        {
          requests = new List<ContentRequest>();
          statusQueue = new Queue<object[]>();
          requestSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
          statusSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
          completionSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
          handlers = new Hashtable();
          // The flag is set before the workers start; the workers wait on handles that already
          // exist, so their start order does not matter.
          initialized = true;
          ThreadStart threadStart = new ThreadStart(RequestThread);
          // Delegate BeginInvoke runs each worker loop on a thread-pool thread rather than a
          // dedicated Thread.
          threadStart.BeginInvoke(null, null);
          threadStart = new ThreadStart(StatusThread);
          threadStart.BeginInvoke(null, null);
          threadStart = new ThreadStart(CompletionThread);
          threadStart.BeginInvoke(null, null);
        }
      }
    }

    /// <summary>
    /// Starts the next request after the status worker has finished dispatching a Completed or
    /// Error record.
    /// </summary>
    private static void CompletionThread()
    {
      Thread.CurrentThread.IsBackground = true;

      try
      {
        // The 5-second wait timeout lets the loop recheck for domain unload even when no signal
        // arrives.
        while (!AppDomain.CurrentDomain.IsFinalizingForUnload())
        {
          if (completionSignal.WaitOne(TimeSpan.FromSeconds(5.0), false))
          {
            // Add a small delay to avoid accessing WebCache in the middle of some critical operation
            Thread.Sleep(TimeSpan.FromSeconds(1.0));

            // Any exception that escapes here ends this worker for good, because the catch is
            // outside the loop.
            ProcessNextRequest();
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Woken by RequestContent (when no update batch is open) and by EndUpdate; both routes go
    /// through ProcessNextRequest.
    /// </summary>
    private static void RequestThread()
    {
      Thread.CurrentThread.IsBackground = true;

      try
      {
        while (!AppDomain.CurrentDomain.IsFinalizingForUnload())
        {
          if (requestSignal.WaitOne(TimeSpan.FromSeconds(5.0), false))
            ProcessNextRequest();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Aborts the active download but keeps the request: it is added back to the queue and starts
    /// again only when a later signal runs ProcessNextRequest.
    /// </summary>
    public static void CancelCurrentDownload()
    {
      if (requests == null)
        return;

      lock (requests)
      {
        if (currentRetriever != null && !currentRetriever.Done)
        {
          // Remove events from WebRetriever and reinsert the request at a lower
          // priority so that the download comes back again later
          try
          {
            ContentRequest request = (ContentRequest)currentRetriever.Tag;

            // A cancelled Critical request is demoted to High so that, once requeued, it cannot
            // pre-empt the request that displaced it.
            if (request.Priority == ContentRequestPriority.Critical)
              request.Priority = ContentRequestPriority.High;

            requests.Add(request);

            // Handlers are detached before Cancel so the cancellation does not post Error or
            // Completed records and drop the callers' handlers.
            currentRetriever.DownloadError -= new WebRetriever.DownloadErrorEvent(OnDownloadError);
            currentRetriever.DownloadProgress -= new WebRetriever.DownloadProgressEvent(OnDownloadProgress);
            currentRetriever.BeforeUnzip -= new EventHandler(OnBeforeUnzip);
            currentRetriever.AfterUnzip -= new EventHandler(OnAfterUnzip);
            currentRetriever.Cancel();
            // Clearing the field lets the next ProcessNextRequest start a new retriever.
            currentRetriever = null;
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Picks the head of the sorted queue and starts its download, cancelling the active download
    /// first only for a different critical request. Called from both the request and completion
    /// workers, so queue and retriever changes happen under the requests lock and BeginDownload
    /// runs outside it.
    /// </summary>
    private static void ProcessNextRequest()
    {
      // Remembered so the catch block can report an error for a request that was already taken off
      // the queue.
      ContentRequest takenRequest = null;

      try
      {
        WebRetriever retriever = null;

        lock (requests)
        {
          if (requests.Count > 0)
          {
            if (requests.Count == 0)
              return;

            // Ordering comes from RequestComparer; whatever it places at index 0 is the only
            // request considered on this pass.
            requests.Sort(new RequestComparer());

            // If a critical request has been inserted in the queue while a 
            // request is active, cancel the active request if needed so that the 
            // critical request processed first
            if (currentRetriever != null && requests[0].Priority == ContentRequestPriority.Critical && (object)requests[0] != currentRetriever.Tag && requests[0].ContentPath != ((ContentRequest)currentRetriever.Tag).ContentPath)
            {
              if (!currentRetriever.Done)
              {
                // Remove events from WebRetriever and reinsert the request at a lower
                // priority so that the download comes back again later
                try
                {
                  ContentRequest activeRequest = (ContentRequest)currentRetriever.Tag;

                  if (activeRequest.Priority == ContentRequestPriority.Critical)
                    activeRequest.Priority = ContentRequestPriority.High;

                  // The displaced request is appended after the sort, so it sits at the end until
                  // the next sort places it by priority.
                  requests.Add(activeRequest);

                  currentRetriever.DownloadError -= new WebRetriever.DownloadErrorEvent(OnDownloadError);
                  currentRetriever.DownloadProgress -= new WebRetriever.DownloadProgressEvent(OnDownloadProgress);
                  currentRetriever.BeforeUnzip -= new EventHandler(OnBeforeUnzip);
                  currentRetriever.AfterUnzip -= new EventHandler(OnAfterUnzip);
                  currentRetriever.Cancel();
                }
                catch
                {
                }
              }

              // Cleared even when the active retriever was already Done, so the critical request
              // starts on this same pass.
              currentRetriever = null;
            }

            // Only begin the first request if no other WebRetriever is in progress
            if (currentRetriever != null)
              return;

            ContentRequest request = requests[0];
            requests.RemoveAt(0);
            takenRequest = request;

            // Priorities not listed in the switch keep mode 2; for example Low gives 4 and High
            // gives 6. A configured HTTP accelerator overrides every mode with 1 when the
            // retriever is built.
            int mode = 2;

            switch (request.Priority)
            {
              case ContentRequestPriority.Medium:
              case ContentRequestPriority.High:
              case ContentRequestPriority.Critical:
                mode = 6;
                break;
              case ContentRequestPriority.Low:
                mode = 4;
                break;
            }

            // Obtain the source URI and the target path
            Uri requestUri = null;
            string headerFile;
            string targetPath;
            // requestUri is null here, so GetRequestPaths builds it from the accelerator or the
            // next rotating server address.
            GetRequestPaths(request, out headerFile, out targetPath, ref requestUri);

            // The target folder must exist before the retriever writes into it.
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

            WebRetriever newRetriever = new WebRetriever(request.ContentSource, requestUri, targetPath, HTTPAccelerator != null ? 1 : mode);
            newRetriever.Tag = request;
            newRetriever.AddToWebCache = true;
            // Preload requests are fetched without unzipping.
            newRetriever.UnzipTarget = !request.Preload;

            currentRetriever = newRetriever;

            // BeforeDownload is not removed by the cancel paths above, so it stays attached to a
            // cancelled retriever.
            currentRetriever.BeforeDownload += new EventHandler(OnBeforeDownload);
            currentRetriever.DownloadError += new WebRetriever.DownloadErrorEvent(OnDownloadError);
            currentRetriever.DownloadProgress += new WebRetriever.DownloadProgressEvent(OnDownloadProgress);
            currentRetriever.BeforeUnzip += new EventHandler(OnBeforeUnzip);
            currentRetriever.AfterUnzip += new EventHandler(OnAfterUnzip);

            retriever = newRetriever;
          }
        }

        if (retriever != null)
        {
          ContentRequest startedRequest = (ContentRequest)retriever.Tag;

          // Send the first status to all handlers
          lock (statusQueue)
          {
            // Progress values are boxed with their exact types (long zeros for byte counts,
            // TimeSpan.MinValue for time left) because StatusThread unboxes them with explicit
            // casts, and unboxing an int as long would throw.
            statusQueue.Enqueue(new object[] { RetrievalStatus.InProgress, startedRequest.ContentSource, startedRequest.ContentPath, (long)0, (long)0, 0, 0, 0, TimeSpan.MinValue, null, 0 });
          }

          statusSignal.Set();

          // Started outside the requests lock so events raised by the retriever can take that lock
          // without waiting on this method.
          retriever.BeginDownload();
        }
      }
      catch (Exception e)
      {
        // If the failure came before a request was taken, it is swallowed without any status
        // record.
        if (takenRequest != null)
        {
          lock (requests)
          {
            // Released only if it still belongs to the failed request, so a download started by
            // another pass is not cleared.
            if (currentRetriever != null && currentRetriever.Tag == (object)takenRequest)
              currentRetriever = null;
          }

          lock (statusQueue)
          {
            statusQueue.Enqueue(new object[] { RetrievalStatus.Error, takenRequest.ContentSource, takenRequest.ContentPath, e });
          }

          statusSignal.Set();
        }
      }
    }

    /// <summary>
    /// Unzip events from the retriever bracket the unzip step with a UI lock.
    /// </summary>
    private static void OnBeforeUnzip(object sender, EventArgs e)
    {
      LockUI();
    }

    private static void OnAfterUnzip(object sender, EventArgs e)
    {
      UnlockUI();
    }

    // Raised when an accelerator setting changes
    public static event PropertyChangedEventHandler PropertyChanged
    {
      // Lock-free subscription: the combined delegate is stored only if the field still holds the
      // value it was built from; otherwise the loop rebuilds from the newer value and retries.
      add
      {
        PropertyChangedEventHandler current = propertyChanged;
        PropertyChangedEventHandler previous;
        do
        {
          previous = current;
          PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
          current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, combined, previous);
        }
        while (!ReferenceEquals(current, previous));
      }
      // Same compare-and-retry loop as add, removing one occurrence of the handler.
      remove
      {
        PropertyChangedEventHandler current = propertyChanged;
        PropertyChangedEventHandler previous;
        do
        {
          previous = current;
          PropertyChangedEventHandler removed = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
          current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, removed, previous);
        }
        while (!ReferenceEquals(current, previous));
      }
    }

    public static string ShareAccelerator
    {
      get
      {
        return shareAccelerator;
      }

      set
      {
        shareAccelerator = value;

        // The sender is the type object because the queue is static; subscribers tell the two
        // settings apart by the property name argument.
        if (propertyChanged != null) propertyChanged(typeof(ContentRequestQueue), new PropertyChangedEventArgs(global::T.U(110)));
      }
    }

    public static string HTTPAccelerator
    {
      get
      {
        return httpAccelerator;
      }

      set
      {
        // A non-null value replaces the rotating content server in new request URIs and forces
        // retriever mode 1.
        httpAccelerator = value;

        if (propertyChanged != null) propertyChanged(typeof(ContentRequestQueue), new PropertyChangedEventArgs(global::T.U(111)));
      }
    }

    /// <summary>
    /// Derives the header file, the target path and, when requestUri is still null, the request
    /// URI. The URI is built as "{server}/{header}"-style text from a format string, with header
    /// equal to the header file name without extension, a separator and the content path using
    /// forward slashes, all lower-cased.
    /// </summary>
    private static void GetRequestPaths(ContentRequest request, out string headerFile, out string targetPath, ref Uri requestUri)
    {
      // The header file is the request's own file name when its lower-cased path contains a
      // particular marker; otherwise a runtime-data setting supplies it.
      headerFile = request.ContentPath.ToLower().Contains(global::T.U(103)) ? Path.GetFileName(request.ContentPath) : (string)DalviLin.Runtime.RuntimeData.GetData(global::T.U(104));

      // Build the source header

      string header = (Path.ChangeExtension(headerFile, null) + global::T.U(16) + request.ContentPath.Replace('\\', '/')).ToLower();

      if (requestUri == null)
      {
        // Passing an existing URI in keeps it, which lets OnBeforeDownload reuse the retriever's
        // URI instead of drawing a new server address.
        requestUri = new Uri(string.Format(global::T.U(105), HTTPAccelerator ?? ContentServers.GetContentServerAddress(), header));
      }

      // Obtain the source
      bool resolved;
      // The target lives under the folder the content source resolves to for the header file; the
      // resolved flag is not used.
      string sourcePath = request.ContentSource.Resolve(global::T.U(103) + headerFile, true, out resolved);
      targetPath = Path.Combine(sourcePath, request.ContentPath);
    }

    /// <summary>
    /// Runs before the retriever downloads, and may satisfy the request from a local disc image
    /// instead. Any exception is swallowed so nothing escapes into the retriever's event.
    /// </summary>
    private static void OnBeforeDownload(object sender, EventArgs e)
    {
      WebRetriever retriever = (WebRetriever)sender;
      ContentRequest request = (ContentRequest)retriever.Tag;

      // Obtain the source URI and the target path
      string headerFile;
      Uri requestUri = retriever.RequestUri;
      string targetPath;
      // The retriever's own URI is passed in, so the metadata check below queries the same address
      // the download uses.
      GetRequestPaths(request, out headerFile, out targetPath, ref requestUri);

      try
      {
        // If the source is set to Disc or Download, need to check to see if the content needs to be updated on the 
        // Download Path.  If the header path was found, there does exist a new image on the disc 
        if (request.ContentSource.SourceType == ContentSourceType.DiscOrDownload && string.IsNullOrEmpty(request.ContentSource.AlternatePath))
        {
          // Clear the resolved path so that Resolve() resolves the source again
          request.ContentSource.ResolvedPath = null;

          bool resolved;
          request.ContentSource.Resolve(global::T.U(103) + headerFile, true, out resolved);
        }

        // Local copying applies only to disc-or-download sources with a known alternate path, and
        // only when the target file is not already present.
        if (request.ContentSource.SourceType == ContentSourceType.DiscOrDownload && !string.IsNullOrEmpty(request.ContentSource.AlternatePath) && !File.Exists(targetPath))
        {
          // Requests whose path ends with a particular suffix stand for a whole image folder;
          // every other path is copied as a single file in the else branch.
          if (request.ContentPath.ToLower().EndsWith(global::T.U(59)))
          {
            // If the base disk image exists, need to check to see if we should update the disk image on the download path
            if (File.Exists(Path.Combine(request.ContentSource.AlternatePath, global::T.U(103) + headerFile)))
            {
              string folderName = Path.GetFileName(Path.GetDirectoryName(request.ContentPath));
              // The newest write time anywhere under the image folder stands for the image's age;
              // an empty folder gives DateTime.MinValue.
              DateTime imageTime = GetLatestWriteTime(Path.Combine(request.ContentSource.AlternatePath, folderName));

              // Pull file information for the source
              FileMetadata metadata;
              WebRetriever.GetFileInfo(request.ContentSource, requestUri, out metadata);

              // The local image is used when the server returned no metadata or the image is at
              // least as new as the server copy; otherwise nothing is copied here.
              if (metadata == null || imageTime >= metadata.TimeStamp)
              {
                // Extract the disk image to the download path

                Guid cacheId = Guid.NewGuid();

                // Lock the download drive to minimize the use by other programs during
                // this entire update cycle

                IntPtr driveLock = DriveControl.LockDrive(Path.GetPathRoot(request.ContentSource.AlternatePath).TrimEnd('\\'));

                try
                {
                  // The disk image can be relatively large, so initiate a lock UI at this level covering the complete copy cycle instead
                  // of periodic locks and unlocks for each file
                  LockUI();
                  try
                  {
                    // Nesting order is drive lock, UI lock, requests lock, then the web cache
                    // update; holding the requests lock stops new requests from being queued or
                    // started during extraction.
                    lock (requests)
                    {
                      WebCache.BeginUpdate();
                      try
                      {
                        ExtractDiscImage(cacheId, request, Path.Combine(request.ContentSource.AlternatePath, folderName), Path.GetDirectoryName(targetPath));
                      }
                      finally
                      {
                        WebCache.EndUpdate();
                      }
                    }
                  }
                  finally
                  {
                    UnlockUI();
                  }
                }
                finally
                {
                  DriveControl.UnlockDrive(driveLock);
                }

                // Create an empty placeholder file
                using (File.Create(targetPath)) { }

                // Mark the file with the offline attribute
                File.SetAttributes(targetPath, FileAttributes.Normal | FileAttributes.Offline);

                // Give the file a timestamp based on the source content
                FileMetadata.SetLastWriteTime(targetPath, imageTime);

                // Add the placeholder file to the web cache
                WebCache.AddFileToCache(targetPath, cacheId, 0);

                try
                {
                  // Clean up leftover files if they exist
                  if (File.Exists(Path.ChangeExtension(targetPath, global::T.U(106))))
                    File.Delete(Path.ChangeExtension(targetPath, global::T.U(106)));

                  if (File.Exists(Path.ChangeExtension(targetPath, global::T.U(107))))
                    File.Delete(Path.ChangeExtension(targetPath, global::T.U(107)));

                  if (File.Exists(FileMetadata.GetMetadataFilename(Path.ChangeExtension(targetPath, global::T.U(106)))))
                    File.Delete(FileMetadata.GetMetadataFilename(Path.ChangeExtension(targetPath, global::T.U(106))));
                }
                catch { }
              }
            }
          }
          else
          {
            // Get the path for the base disc image file
            string imageFile = Path.Combine(request.ContentSource.AlternatePath, request.ContentPath);

            // By-pass any data files and copy it from the base disk image instead
            if (File.Exists(imageFile))
            {
              // No overwrite flag is needed because the target was checked to be absent.
              File.Copy(imageFile, targetPath);

              File.SetAttributes(targetPath, FileAttributes.Normal | FileAttributes.Offline);

              // Get last write time from the disk image
              FileMetadata.SetLastWriteTime(targetPath, FileMetadata.GetLastWriteTime(imageFile));
              // The file is cached with its size taken from the image copy, cast to int.
              WebCache.AddFileToCache(targetPath, (int)FileMetadata.GetFileSize(imageFile));
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Invokes a public instance method, found by name through reflection on the main window's
    /// runtime type, to lock the client UI; repeated calls do nothing until UnlockUI.
    /// </summary>
    public static void LockUI()
    {
      if (uiLocked)
        return;

      uiLocked = true;

      Type windowType = DalviLin.Runtime.ClientUI.MainWindow.GetType();

      MethodInfo method = windowType.GetMethod(global::T.U(108), BindingFlags.Public | BindingFlags.Instance);
      method.Invoke(DalviLin.Runtime.ClientUI.MainWindow, null);
    }

    /// <summary>
    /// Counterpart of LockUI; the flag means only the first call after a lock reaches the window.
    /// </summary>
    public static void UnlockUI()
    {
      if (!uiLocked)
        return;

      uiLocked = false;

      Type windowType = DalviLin.Runtime.ClientUI.MainWindow.GetType();

      MethodInfo method = windowType.GetMethod(global::T.U(109), BindingFlags.Public | BindingFlags.Instance);
      method.Invoke(DalviLin.Runtime.ClientUI.MainWindow, null);
    }

    /// <summary>
    /// Counts the files first so that CopyDirectory can report a percentage across the whole tree.
    /// </summary>
    private static void ExtractDiscImage(Guid cacheId, ContentRequest request, string sourceDirectory, string targetDirectory)
    {
      int totalFiles = CountFiles(sourceDirectory);
      int copiedFiles = 0;

      CopyDirectory(cacheId, request, sourceDirectory, targetDirectory, totalFiles, ref copiedFiles);
    }

    /// <summary>
    /// Recursive count of files in the folder and all subfolders; folders themselves are not
    /// counted.
    /// </summary>
    private static int CountFiles(string directory)
    {
      int count = Directory.GetFiles(directory).Length;

      foreach (string subDirectory in Directory.GetDirectories(directory))
        count += CountFiles(subDirectory);

      return count;
    }

    /// <summary>
    /// Mirrors the source tree into the target, depth-first, with files of a folder before its
    /// subfolders. copiedFiles is shared by reference across the recursion so the percentage covers
    /// the whole tree.
    /// </summary>
    private static void CopyDirectory(Guid cacheId, ContentRequest request, string sourceDirectory, string targetDirectory, int totalFiles, ref int copiedFiles)
    {
      try
      {
        Directory.CreateDirectory(targetDirectory);

        foreach (string sourceFile in Directory.GetFiles(sourceDirectory))
        {
          lock (statusQueue)
          {
            // Reported before the copy, so the value runs from 0 up to (total-1)/total; for
            // example with 8 files the fourth file reports 3/8*100 = 37.5, truncated to 37.
            int percent = (int)Math.Truncate(Convert.ToDouble(copiedFiles) / Convert.ToDouble(totalFiles) * 100.0);

            statusQueue.Enqueue(new object[] { RetrievalStatus.InProgress, request.ContentSource, request.ContentPath, (long)0, (long)0, 0, 0, 0, TimeSpan.MinValue, Path.GetFileName(sourceFile), percent });
          }

          statusSignal.Set();

          string targetFile = Path.Combine(targetDirectory, Path.GetFileName(sourceFile));
          DateTime sourceTime = FileMetadata.GetLastWriteTime(sourceFile);

          // A file is copied only if the target is missing or older than the source; an up-to-date
          // target is still registered under this cache id, with size 0.
          if (!File.Exists(targetFile) || FileMetadata.GetLastWriteTime(targetFile) < sourceTime)
          {
            File.Copy(sourceFile, targetFile, true);
            File.SetAttributes(targetFile, FileAttributes.Normal | FileAttributes.Offline);

            FileMetadata.SetLastWriteTime(targetFile, sourceTime);
            WebCache.AddFileToCache(targetFile, cacheId, (int)FileMetadata.GetFileSize(sourceFile));
          }
          else
          {
            WebCache.AddFileToCache(targetFile, cacheId, 0);
          }

          copiedFiles++;
        }

        foreach (string sourceSubDirectory in Directory.GetDirectories(sourceDirectory))
        {
          string targetSubDirectory = Path.Combine(targetDirectory, Path.GetFileName(sourceSubDirectory));

          CopyDirectory(cacheId, request, sourceSubDirectory, targetSubDirectory, totalFiles, ref copiedFiles);
        }
      }
      catch (Exception e)
      {
        // Each recursion level logs and rethrows, so a failure deep in the tree is logged once per
        // enclosing level before reaching the caller.
        GlobalCommon.Logger.Log(e.ToString());
        throw;
      }
    }

    /// <summary>
    /// Returns DateTime.MinValue when the folder tree holds no files.
    /// </summary>
    private static DateTime GetLatestWriteTime(string directory)
    {
      DateTime latest = DateTime.MinValue;

      foreach (string file in Directory.GetFiles(directory))
      {
        DateTime fileTime = FileMetadata.GetLastWriteTime(file);

        if (fileTime > latest)
          latest = fileTime;
      }

      foreach (string subDirectory in Directory.GetDirectories(directory))
      {
        DateTime subDirectoryTime = GetLatestWriteTime(subDirectory);

        if (subDirectoryTime > latest)
          latest = subDirectoryTime;
      }

      return latest;
    }

    /// <summary>
    /// Sends progress straight to the path's status-wanting handlers on the calling thread, without
    /// going through the status queue.
    /// </summary>
    public static void BroadcastDownloadProgress(object sender, WebRetriever.DownloadProgressArgs e)
    {
      WebRetriever retriever = (WebRetriever)sender;
      ContentRequest request = (ContentRequest)retriever.Tag;
      IContentSource contentSource = request.ContentSource;
      string contentPath = request.ContentPath;

      List<RequestHandler> handlerList;

      lock (handlers)
      {
        handlerList = (List<RequestHandler>)handlers[contentPath.ToLower()];
      }

      if (handlerList != null)
      {
        DownloadStatus status = new DownloadStatus(e.BytesRetrieved, e.TotalBytes, e.PercentDownloaded, e.KBps, e.MaxKBps, e.EstimatedTimeRemaining, e.UnzippingFile, e.UnzipPercent);

        foreach (RequestHandler handler in handlerList.ToArray())
        {
          if (handler.WantDownloadStatus)
          {
            handler.Callback(new ContentHandlerArgs(handler.Tag, handler.Title, contentSource, contentPath, RetrievalStatus.InProgress, status));
          }
        }
      }
    }

    /// <summary>
    /// On the final progress event the retriever is closed and a Completed record posted; the
    /// status worker then wakes the completion worker, which starts the next request.
    /// </summary>
    private static void OnDownloadProgress(object sender, WebRetriever.DownloadProgressArgs e)
    {
      WebRetriever retriever = (WebRetriever)sender;
      ContentRequest request = (ContentRequest)retriever.Tag;

      if (retriever.Done)
      {
        // Release the current retriever so that the next request can begin
        CloseCurrentRetriever();

        lock (statusQueue)
        {
          statusQueue.Enqueue(new object[] { RetrievalStatus.Completed, request.ContentSource, request.ContentPath });
        }
      }
      else
      {
        lock (statusQueue)
        {
          // These eleven values must keep their order and types, since StatusThread rebuilds
          // DownloadStatus by unboxing items 3 to 10 by position.
          statusQueue.Enqueue(new object[] { RetrievalStatus.InProgress, request.ContentSource, request.ContentPath, e.BytesRetrieved, e.TotalBytes, e.PercentDownloaded, e.KBps, e.MaxKBps, e.EstimatedTimeRemaining, e.UnzippingFile, e.UnzipPercent });
        }
      }

      statusSignal.Set();
    }

    /// <summary>
    /// Errors end the download like completion does, posting the exception as item 3 of the record.
    /// </summary>
    private static void OnDownloadError(object sender, WebRetriever.DownloadErrorArgs e)
    {
      WebRetriever retriever = (WebRetriever)sender;
      ContentRequest request = (ContentRequest)retriever.Tag;

      // Release the current retriever so that the next request can begin
      CloseCurrentRetriever();

      lock (statusQueue)
      {
        statusQueue.Enqueue(new object[] { RetrievalStatus.Error, request.ContentSource, request.ContentPath, e.Exception });
      }

      statusSignal.Set();
    }

    /// <summary>
    /// Closes and clears whichever retriever is active at the time of the call.
    /// </summary>
    private static void CloseCurrentRetriever()
    {
      if (currentRetriever != null)
      {
        currentRetriever.Close();
        currentRetriever = null;
      }
    }

    /// <summary>
    /// Drains the status queue on each wake, because one auto-reset signal may stand for several
    /// queued records; callbacks run outside the queue lock. This loop has no outer catch, unlike
    /// the other two workers.
    /// </summary>
    private static void StatusThread()
    {
      while (!AppDomain.CurrentDomain.IsFinalizingForUnload())
      {
        if (statusSignal.WaitOne(TimeSpan.FromSeconds(5.0), false))
        {
          object[] item;

          do
          {
            item = null;

            lock (statusQueue)
            {
              if (statusQueue.Count != 0)
                item = statusQueue.Dequeue();
            }
            // end lock

            if (item != null && item.Length > 0)
            {
              try
              {
                RetrievalStatus status = (RetrievalStatus)item[0];

                switch (status)
                {
                  case RetrievalStatus.Completed:
                  // Completed and Error records share one path; only Error records carry an
                  // exception at index 3, which is why the length is checked.
                  case RetrievalStatus.Error:

                    IContentSource finishedSource = (IContentSource)item[1];
                    string finishedPath = (string)item[2];

                    List<RequestHandler> finishedHandlers;

                    lock (handlers)
                    {
                      finishedHandlers = (List<RequestHandler>)handlers[finishedPath.ToLower()];
                    }

                    try
                    {
                      if (finishedHandlers != null)
                      {
                        foreach (RequestHandler handler in finishedHandlers.ToArray())
                        {
                          if (handler.Callback != null)
                          {
                            ContentHandlerArgs args = new ContentHandlerArgs(handler.Tag, handler.Title, finishedSource, finishedPath, status, null);

                            if (item.Length >= 4)
                              args.Exception = (Exception)item[3];

                            try
                            {
                              // A failing completion callback is ignored so the remaining handlers
                              // still get called.
                              handler.Callback(args);
                            }
                            catch { }
                          }
                        }
                      }
                    }
                    finally
                    {
                      lock (handlers)
                      {
                        // Removed in finally so the handler list is dropped even if building
                        // arguments fails; a later RequestContent for the path starts a fresh
                        // list.
                        handlers.Remove(finishedPath.ToLower());
                      }
                    }

                    // Wakes the completion worker only after handlers are called and removed.
                    completionSignal.Set();
                    break;

                  case RetrievalStatus.InProgress:

                    IContentSource progressSource = (IContentSource)item[1];
                    string progressPath = (string)item[2];

                    List<RequestHandler> progressHandlers;

                    lock (handlers)
                    {
                      progressHandlers = (List<RequestHandler>)handlers[progressPath.ToLower()];
                    }

                    if (progressHandlers != null)
                    {
                      DownloadStatus downloadStatus = new DownloadStatus((long)item[3], (long)item[4], (int)item[5], (int)item[6], (int)item[7], (TimeSpan)item[8], (string)item[9], (int)item[10]);

                      foreach (RequestHandler handler in progressHandlers.ToArray())
                      {
                        if (handler.WantDownloadStatus)
                        {
                          // A callback that throws here ends handling of this record through the
                          // outer catch, so later handlers miss this update.
                          handler.Callback(new ContentHandlerArgs(handler.Tag, handler.Title, progressSource, progressPath, RetrievalStatus.InProgress, downloadStatus));
                        }
                      }
                    }

                    break;
                }
              }
              catch (Exception e)
              {
                GlobalCommon.Logger.Log(e.ToString());
              }
            }
          }
          while (item != null);
        }
      }
    }

    /// <summary>
    /// Registers the caller's callback and queues the content, merging with a queued request for
    /// the same path instead of adding a duplicate. The handler table is keyed by lower-cased path,
    /// while the queue match below compares ContentPath by exact string equality.
    /// </summary>
    public static void RequestContent(IContentSource contentSource, string contentRoot, string contentPath, string title,
      object tag, ContentHandler callback, ContentRequestPriority priority, bool wantDownloadStatus, bool preload,
      bool critical)
    {
      // Make sure the background threads have been set up

      Initialize();

      // Register the callback for the content path

      List<RequestHandler> handlerList;

      lock (handlers)
      {
        handlerList = (List<RequestHandler>)handlers[contentPath.ToLower()];

        if (handlerList == null)
        {
          handlerList = new List<RequestHandler>();
          handlers[contentPath.ToLower()] = handlerList;
        }

        // Every call adds a handler, even for a path that is already queued or downloading, so
        // each caller is notified.
        handlerList.Add(new RequestHandler(title, tag, callback, wantDownloadStatus));
      }

      // Procedure for queuing items

      lock (requests)
      {
        // If the same item has already been queued, escalate its priority
        bool isNew = true;

        foreach (ContentRequest request in requests)
        {
          if (request.ContentPath == contentPath)
          {
            isNew = false;

            // Priority only ever rises through merging; a lower priority never downgrades a queued
            // request.
            if (request.Priority < priority)
              request.Priority = priority;

            // A non-preload caller turns a queued preload into a normal request, so it will be
            // unzipped.
            if (request.Preload && !preload)
              request.Preload = false;
          }
          else if (priority == ContentRequestPriority.Critical && request.Priority == ContentRequestPriority.Critical)
            request.Priority = ContentRequestPriority.High;
        }

        // Actually add the item to the download queue if we haven't previously seen this request

        if (isNew)
          requests.Add(new ContentRequest(contentSource, contentPath, title, priority, preload, critical));
      }

      // Inside a BeginUpdate/EndUpdate batch, queuing is silent and EndUpdate wakes the worker
      // instead.
      if (updateCount == 0)
        requestSignal.Set();
    }

    /// <summary>
    /// Only Medium requests drop to Low; other priorities are unchanged and the active download is
    /// untouched.
    /// </summary>
    public static void DowngradeUnfinishedRequests()
    {
      if (requests != null)
      {
        lock (requests)
        {
          foreach (ContentRequest request in requests)
          {
            if (request.Priority == ContentRequestPriority.Medium)
              request.Priority = ContentRequestPriority.Low;
          }
        }
      }
    }

    /// <summary>
    /// Calls pair with EndUpdate; the counter is changed without a lock.
    /// </summary>
    public static void BeginUpdate()
    {
      updateCount++;
    }

    public static void EndUpdate()
    {
      // The worker is woken on every EndUpdate once the queue exists, even when the counter stays
      // above zero; for example Begin, Begin, End leaves 1 yet still signals.
      updateCount--;

      if (requestSignal != null)
        requestSignal.Set();
    }

    /// <summary>
    /// Drops all callbacks and queued requests; an active download keeps running, and its
    /// completion finds no handlers to call.
    /// </summary>
    public static void ClearAll()
    {
      if (handlers != null)
      {
        lock (handlers)
        {
          handlers.Clear();
        }
      }

      if (requests != null)
      {
        lock (requests)
        {
          requests.Clear();
        }
      }
    }

    public static void ClearPreloads()
    {
      if (requests != null)
      {
        lock (requests)
        {
          // The index advances only when nothing was removed, because RemoveAt shifts the next
          // item into the current slot.
          for (int index = 0; index < requests.Count; )
          {
            if (requests[index].Preload)
              requests.RemoveAt(index);
            else
              index++;
          }
        }
      }
    }

    /// <summary>
    /// One caller's registration for a content path; the title and tag are passed back unchanged in
    /// every ContentHandlerArgs.
    /// </summary>
    private struct RequestHandler
    {
      internal readonly string Title;
      internal readonly object Tag;
      internal readonly ContentHandler Callback;
      internal readonly bool WantDownloadStatus;

      public RequestHandler(string title, object tag, ContentHandler callback, bool wantDownloadStatus)
      {
        Title = title;
        Tag = tag;
        Callback = callback;
        WantDownloadStatus = wantDownloadStatus;
      }
    }
  }

  // Since the HTTP connector checks for DNS queries on server names, we should be fairly cautious - some client
  // DNS servers will make connections to servers at a high rate and will stop reporting IP addresses to us
  // if too many consecutive queries are made - this is especially an issue when the client system has multiple
  // NICs or Wi-Fi connections
  public class ContentServers
  {
    /// <summary>
    /// Resolved once and reused for every later call, so DNS is queried at most once per successful
    /// lookup.
    /// </summary>
    internal static System.Net.IPAddress[] serverAddresses;

    public ContentServers()
    {
    }

    /// <summary>
    /// Starts at -1 so the first call returns address 0.
    /// </summary>
    internal static int serverIndex = -1;

    public static string GetContentServerAddress()
    {
      try
      {
        if (serverAddresses == null)
        {
          try
          {
            // Resolves a fixed host name held in the string table.
            serverAddresses = Dns.GetHostAddresses(global::T.U(28));
          }
          catch
          {
            // Since this is a legacy server use an IP address that
            // won't be changed to a DNS name
            serverAddresses = new System.Net.IPAddress[] { new System.Net.IPAddress(447272003L) };
          }
        }

        // Rotate through the available server addresses
        serverIndex++;
        // Round-robin through the cached addresses; with three addresses successive calls return
        // indexes 0, 1, 2, 0.
        if (serverIndex > serverAddresses.Length - 1)
          serverIndex = 0;

        return serverAddresses[serverIndex].ToString();
      }
      catch
      {
        // Any failure, including an empty address list (index 0 throws), falls back to the host
        // name string itself.
        return global::T.U(28);
      }
    }
  }
}
