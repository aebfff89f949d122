using System;
using System.Net;
using System.Threading;

namespace Allador.Util
{
    /// <summary>
    /// Queue order: a higher priority is served first. Callers name some priorities differently;
    /// those names stand for the same values.
    /// </summary>
    public enum ContentRequestPriority
    {
        Low = 0,
        Medium = 1,
        Normal = Medium,
        High = 2,
        Critical = 3,
        // Content a viewer or the course browser is waiting on
        Immediate = Critical,
        CriticalPath = Critical,
        COURSE_DATA = Critical,
    }

    public enum RetrievalStatus
    {
        InProgress = 0,
        Progress = InProgress,
        // The content is in place under the source's resolved path
        Completed = 1,
        Complete = Completed,
        Success = Completed,
        Retrieved = Completed,
        Accepted = Completed,
        // The content could not be retrieved; ContentHandlerArgs.Exception tells why
        Error = 2,
        Failed = Error,
        DidNotRetrieve = Error,
        NotFound = Error,
    }

    public delegate void ContentHandler( ContentHandlerArgs args );

    /// <summary>
    /// One queued download. RequestId keeps requests of equal priority in the order they came.
    /// </summary>
    public class ContentRequest
    {
        internal static int lastRequestId;

        public readonly int RequestId;
        public readonly IContentSource ContentSource;
        public readonly string ContentPath;
        public readonly string Title;
        public readonly bool Critical;
        public ContentRequestPriority Priority;
        public bool Preload;

        public ContentRequest( IContentSource contentSource, string contentPath, string title, ContentRequestPriority priority, bool preload, bool critical )
        {
            RequestId = Interlocked.Increment( ref lastRequestId );
            ContentSource = contentSource;
            ContentPath = contentPath;
            Title = title;
            Priority = priority;
            Preload = preload;
            Critical = critical;
        }
    }

    public class ContentHandlerArgs
    {
        public readonly object Tag;
        public readonly string Title;
        public readonly IContentSource ContentSource;
        public readonly string ContentPath;
        public readonly RetrievalStatus RetrievalStatus;
        public readonly DownloadStatus? DownloadStatus;
        public Exception Exception;

        public ContentHandlerArgs( object tag, string title, IContentSource contentSource, string contentPath, RetrievalStatus retrievalStatus, DownloadStatus? downloadStatus )
        {
            Tag = tag;
            Title = title;
            ContentSource = contentSource;
            ContentPath = contentPath;
            RetrievalStatus = retrievalStatus;
            DownloadStatus = downloadStatus;
        }

        /// <summary>
        /// Where the content lands: the content path under the source's resolved path.
        /// </summary>
        public string FullContentPath
        {
            get
            {
                return Paths.ExpandPath( ContentSource.ResolvedPath, ContentPath );
            }
        }
    }

    /// <summary>
    /// Where content comes from. Resolve finds the root that holds a header file and sets
    /// ResolvedPath; AlternatePath is the disc beside a download source. The source's credentials
    /// are used for its downloads.
    /// </summary>
    public interface IContentSource : ICredentials
    {
        string Resolve( string headerFile, bool prompt, out bool resolved );
        ContentSourceType SourceType { get; }
        string Path { get; }
        string ResolvedPath { get; set; }
        string AlternatePath { get; }
        string Network { get; }
        string Options { get; }
        string Username { get; }
        string Password { get; }
        string Domain { get; }
    }

    /// <summary>
    /// Names callers use for the same kind of source stand for one value.
    /// </summary>
    public enum ContentSourceType
    {
        // A disc in AlternatePath, else the download folder
        DiscOrDownload = 0,
        Disc = DiscOrDownload,
        CdDvd = DiscOrDownload,
        CD = DiscOrDownload,
        Media = DiscOrDownload,
        // A folder on a network share, with optional credentials
        Network = 1,
        NetworkDisk = Network,
        // A folder on this machine's drives; an empty Path means the default one
        Local = 2,
        LocalDrive = Local,
        LocalDisc = Local,
        Harddrive = Local,
        // The task helper installs courses into a local folder and uninstalls them from it
        Disk = Local,
        // A shared folder that keeps its own record of installed courses
        Library = 3,
        LocalEdvantage = Library,
        Accelerator = 4,
        Installed = 5,
        // FTP servers a course is published to
        FTP = 6,
        Server = FTP,
        Url = 7,
        Web = 8,
        Zip = 9,
        // A folder the user picked, installed into directly
        Path = 10,
        DirectoryPathOnly = Path,
        WindowsTest = 12,
        System = 13,
    }
}
