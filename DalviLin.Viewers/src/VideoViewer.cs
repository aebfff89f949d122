using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Xml;

using Allador.Util;
using DalviLin.Data;

namespace DalviLin.Viewers
{
    /// <summary>
    /// Plays a course video with its chapter menu (.mnu) and captions (.cc.smi) in a VideoCtl.
    /// The course browser drives it through a VideoController.
    /// </summary>
    public class VideoViewer : UserControl, IViewer
    {
        readonly WindowsFormsHost host;
        readonly VideoCtl video;

        XmlNode node;
        string videoPath;
        string index;
        ContentHandlerArgs contentArgs;
        readonly List<string> files = new List<string>();
        DateTime? beginTime;
        DateTime? endTime;

        public VideoViewer()
        {
            host = new WindowsFormsHost();
            video = new VideoCtl(host);
            host.Child = video;
            Content = host;

            Visibility = Visibility.Hidden;
            DataContextChanged += OnDataContextChanged;
            SizeChanged += OnSizeChanged;
        }

        public VideoCtl Video
        {
            get { return video; }
        }

        static void ExtractInfo(XmlNode node, out string index, out string videoPath)
        {
            index = (node.Attributes["index"] != null) ? node.Attributes["index"].Value : "";
            videoPath = Paths.ExtractRelativePath("Outlines", node.Attributes["href"].Value);
        }

        /// <summary>
        /// The video, then its captions and chapter menu beside it.
        /// </summary>
        public static Preload[] GetPreloads(XmlNode node)
        {
            string index, videoPath;
            ExtractInfo(node, out index, out videoPath);

            return new Preload[]
            {
                new Preload(videoPath, index),
                new Preload(Path.ChangeExtension(videoPath, ".cc.smi"), index),
                new Preload(Path.ChangeExtension(videoPath, ".mnu"), index)
            };
        }

        /// <summary>
        /// A course node has its files fetched one after another; a path (a video linked from a
        /// page, whose files the page already fetched) plays at once.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is XmlNode)
            {
                node = (XmlNode)DataContext;
                ExtractInfo(node, out index, out videoPath);
                foreach (Preload preload in GetPreloads(node))
                    files.Add(preload.Path);

                RequestNextFile();
            }
            else if (DataContext is string)
                ShowVideo((string)DataContext);
        }

        void RequestNextFile()
        {
            string path = files[0];
            files.RemoveAt(0);

            // The video is asked for by its node; captions and menu, which a video may lack, from
            // the source the video came from, as the HTML viewer asks for a page's files.
            if (path == videoPath)
                ContentRetriever.RequestContent(node, path, null, index, this, OnContentRetrieved, ContentRequestPriority.Immediate, true, false, true);
            else
                ContentRetriever.RequestContent(contentArgs.ContentSource, path, null, index + " " + Path.GetFileName(path), this, OnContentRetrieved, ContentRequestPriority.Normal, true, false, true);
        }

        /// <summary>
        /// Once the video is there, captions and menu are fetched whether or not each is found;
        /// then it plays.
        /// </summary>
        void OnContentRetrieved(ContentHandlerArgs args)
        {
            ViewerFactory.DoProgress(this, args);

            if (args.RetrievalStatus == RetrievalStatus.InProgress)
                return;
            if (args.ContentPath == videoPath)
            {
                if (args.RetrievalStatus != RetrievalStatus.Completed)
                    return;
                contentArgs = args;
            }

            if (files.Count > 0)
                RequestNextFile();
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(ShowVideo), Paths.ExpandPath(contentArgs.ContentSource.ResolvedPath, videoPath));
        }

        void ShowVideo(string path)
        {
            video.LoadMedia(path, Path.ChangeExtension(path, ".mnu"), Path.ChangeExtension(path, ".cc.smi"));

            Visibility = Visibility.Visible;
            beginTime = DateTime.Now;
        }

        /// <summary>
        /// The video is scaled to fit the room the viewer is given.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            host.MaxWidth = e.NewSize.Width;
            host.MaxHeight = e.NewSize.Height;
            video.ResizeVideo();
        }

        public void Stop()
        {
            endTime = DateTime.Now;
            video.CloseMedia();
        }

        /// <summary>
        /// Posts the time from the start of playing to Stop, counted up to the video's length.
        /// </summary>
        public void Score()
        {
            if (node != null && beginTime.HasValue && endTime.HasValue && endTime.Value > beginTime.Value)
            {
                double seconds = endTime.Value.Subtract(beginTime.Value).TotalSeconds;
                if (video.mMedia != null && video.mMedia.duration > 0 && seconds > video.mMedia.duration)
                    seconds = video.mMedia.duration;

                Scores.PostScore(node, 0f, 1f, Convert.ToUInt32(seconds));
            }
        }
    }
}
