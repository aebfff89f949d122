using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Allador.Util;
using DalviLin.Data;
using DalviLin.Viewers;
using DalviLin.WCF;

namespace ObviRix.Setup
{
    /// <summary>
    /// Fetches a course for offline use on a thread of its own, started by the constructor: the
    /// course outline first, then every file its pages' viewers ask for (ViewerFactory.Preload),
    /// into the user's content source. ProgressChanged is raised on that thread after each change; an error ends the run.
    /// </summary>
    public class PreloadThread
    {
        readonly Guid UserId;
        readonly int CdId;
        readonly Thread Worker;
        volatile bool Cancelled;
        int Requested, Retrieved;

        public event EventHandler ProgressChanged;

        public PreloadThread(Guid userId, int cdId)
        {
            UserId = userId;
            CdId = cdId;
            Worker = new Thread(Run) { IsBackground = true, Name = "PreloadThread" };
            Worker.Start();
        }

        /// <summary>
        /// Empty while no error occurred.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// What is being fetched now.
        /// </summary>
        public string RetrieverStatus { get; private set; }

        /// <summary>
        /// Percent of the course's files fetched; null until the outline is read.
        /// </summary>
        public int? Progress { get; private set; }

        /// <summary>
        /// Stops reporting and drops the files not yet fetched from the download queue.
        /// </summary>
        public void Cancel()
        {
            Cancelled = true;
            ContentRequestQueue.ClearPreloads();
        }

        void Run()
        {
            try
            {
                Product product = Product.LoadById(CdId);
                if (product == null)
                    Fail("The selected course is not known on this computer.");
                else if (!OrbisServer.Current.OrbisServerIsAccessible)
                    Fail("The server cannot be reached. Content can only be preloaded while online.");
                else
                {
                    ContentRetriever.Initialize(User.LoadById(UserId) ?? User.Current, null);
                    Report("Course Outline");
                    ContentRetriever.RequestContent(null, "outlines\\" + product.OutlineFile, null, "Course Outline", null, OutlineRetrieved,
                        ContentRequestPriority.Low, true, false, false);
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        void OutlineRetrieved(ContentHandlerArgs args)
        {
            if (args.RetrievalStatus == RetrievalStatus.InProgress)
                return;
            if (args.RetrievalStatus != RetrievalStatus.Completed)
            {
                Fail(args.Exception != null ? args.Exception.Message : "The course outline could not be retrieved.");
                return;
            }
            try
            {
                XmlDocument outline = new XmlDocument();
                outline.Load(args.FullContentPath);
                List<XmlNode> pages = new List<XmlNode>();
                foreach (XmlNode node in outline.SelectNodes("//*[@href]"))
                    pages.Add(node);
                Progress = 0;
                int requested = ViewerFactory.Preload(pages, FileRetrieved);
                lock (this)
                {
                    Requested = requested;
                    Progress = Requested == 0 ? 100 : Retrieved * 100 / Requested;
                }
                Report(null);
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        void FileRetrieved(ContentHandlerArgs args)
        {
            if (args.RetrievalStatus == RetrievalStatus.Error)
                Fail(args.Exception != null ? args.Exception.Message : "The content could not be retrieved: " + args.ContentPath);
            else
            {
                // Files already here complete before Preload returns their count.
                lock (this)
                    if (args.RetrievalStatus == RetrievalStatus.Completed && ++Retrieved <= Requested)
                        Progress = Retrieved * 100 / Requested;
                Report(args.Title);
            }
        }

        void Fail(string message)
        {
            ErrorMessage = message;
            Report(null);
        }

        void Report(string status)
        {
            if (Cancelled)
                return;
            RetrieverStatus = status;
            if (ProgressChanged != null)
                ProgressChanged(this, EventArgs.Empty);
        }
    }
}
