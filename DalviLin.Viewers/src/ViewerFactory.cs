using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;

using Allador.Util;
using DalviLin.Data;
using DalviLin.Runtime;

namespace DalviLin.Viewers
{
    /// <summary>
    /// Makes the viewer for a course node and reports the viewers' downloads to the course
    /// browser's progress display.
    /// </summary>
    public static class ViewerFactory
    {
        /// <summary>
        /// The display that shows the download of the viewer made last.
        /// </summary>
        public static DownloadProgress DownloadProgressControl { get; set; }

        /// <summary>
        /// The viewer for the node, bound to it, or null for a node that names no file. A node
        /// that names its sim in path or simfile (a sim question of an exam) gets it as its href.
        /// </summary>
        public static FrameworkElement GenerateViewer(XmlNode node)
        {
            XmlAttribute simFile = node.Attributes["path"] ?? node.Attributes["simfile"];
            if (node.Attributes["href"] == null && simFile != null)
                ((XmlElement)node).SetAttribute("href", simFile.Value);

            Type viewerType = GetViewerType(node);
            if (viewerType == null)
                return null;

            FrameworkElement viewer = (FrameworkElement)Activator.CreateInstance(viewerType);
            if (DownloadProgressControl != null)
                DownloadProgressControl.AcceptableSender = viewer;
            viewer.DataContext = node;
            return viewer;
        }

        /// <summary>
        /// Chosen by the href's extension: exams (a .dat exam opens as .exm once the outline
        /// redirects exams), sims, videos and pictures; any other page opens in the HTML viewer,
        /// unless the node is of type sim, which makes an HTML page a Silverlight lab.
        /// </summary>
        static Type GetViewerType(XmlNode node)
        {
            if (node.Attributes["href"] == null)
                return null;
            if (node.Attributes["path"] != null || node.Attributes["simfile"] != null)
                return typeof(SimViewer);

            switch (Path.GetExtension(node.Attributes["href"].Value).ToLower())
            {
                case ".exm":
                    return typeof(LorlariaExamViewer);
                case ".dat":
                    return string.IsNullOrEmpty(RuntimeData.GetData("ExamExmRedirectPath") as string) ? typeof(ExamViewer) : typeof(LorlariaExamViewer);
                case ".sim":
                case ".sdf":
                case ".rdx":
                    return typeof(SimViewer);
                case ".wmv":
                case ".avi":
                    return typeof(VideoViewer);
                case ".jpg":
                case ".png":
                    return typeof(ImageViewer);
            }
            return OutlineUtil.GetResourceType(node) == "S" ? typeof(SimViewer) : typeof(HTMLViewer);
        }

        /// <summary>
        /// Queues the files the nodes' viewers will ask for, as each viewer's GetPreloads names
        /// them, behind the content being viewed; the handler gets their progress. Returns how many
        /// files were asked for.
        /// </summary>
        public static int Preload(List<XmlNode> nodes, ContentHandler handler)
        {
            int requested = 0;
            foreach (XmlNode node in nodes)
            {
                Type viewerType = GetViewerType(node);
                if (viewerType == null)
                    continue;

                Preload[] preloads = (Preload[])viewerType.InvokeMember("GetPreloads", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { node });
                foreach (Preload preload in preloads)
                    ContentRetriever.RequestContent(node, preload.Path, preload.ZipPath, preload.Title, null, handler, ContentRequestPriority.Low, true, true, false);
                requested += preloads.Length;
            }
            return requested;
        }

        /// <summary>
        /// Viewers report every status of their downloads here; the display keeps only those of
        /// the viewer it was last given.
        /// </summary>
        public static void DoProgress(object sender, ContentHandlerArgs args)
        {
            if (DownloadProgressControl != null)
                DownloadProgressControl.DoProgress(sender, args);
        }
    }
}
