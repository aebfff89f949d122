/*
 * Shows a single image resource from an outline XML node, records how long it was visible, and can
 * print it. When the data context changes, the node's href is turned into a local path and the
 * content is requested. The retrieval callback stores the completed result and queues
 * OnContentLoaded on the UI thread, which loads the bitmap and starts the timer. Stop stamps the
 * end time, and Score posts the elapsed seconds. Print goes through a Windows Forms print dialog
 * and scales the file read from disk to fit the page margins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Xml;

using Allador.Util;
using DalviLin.Data;

namespace DalviLin.Viewers
{
    /// <summary>
    /// Interaction logic for ImageViewer.xaml
    /// </summary>
    public partial class ImageViewer : UserControl, IPrint, IViewer
    {
        public ImageViewer()
        {
            InitializeComponent();

            // The control stays hidden until OnContentLoaded has a bitmap, so a failed load leaves
            // nothing on screen.
            Visibility = Visibility.Hidden;
        }

        // when the data context is changed we check the node that got passed in for the
        // resource href, and also get a local filepath for the resource, BEFORE the node goes away
        XmlNode node;
        string localFilepath;
        /// <summary>
        /// This is set only when a retrieval completes. Both OnContentLoaded and printDoc_PrintPage
        /// build the file path from its resolved source path.
        /// </summary>
        ContentHandlerArgs lastHandlerArgs;
        /// <summary>
        /// Set when the image becomes visible. Score posts a time only when both this and endTime
        /// (set by Stop) exist and end is later than begin.
        /// </summary>
        DateTime? beginTime;
        DateTime? endTime;

        static void ExtractInfo(XmlNode node, out string href, out string index, out string localFilepath)
        {
            // The href attribute is required. A missing index attribute becomes an empty string.
            // The local path is href run through Paths.ExtractRelativePath with "Outlines".
            href = node.Attributes["href"].Value;
            index = (node.Attributes["index"] != null) ? node.Attributes["index"].Value : "";
            localFilepath = Paths.ExtractRelativePath("Outlines", href);
        }

        // called when the data context changes, so we can grab our filepath
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            node = (XmlNode)DataContext;
            string href, index;
            ExtractInfo(node, out href, out index, out localFilepath);

            // The node and local path are captured here, before the context can change; the
            // retrieval result arrives later in OnContentRetrieved.
            ContentRetriever.RequestContent(node, localFilepath, null, index, this, OnContentRetrieved, ContentRequestPriority.Immediate, true, false, true);
        }

        // figure out preload info
        public static Preload[] GetPreloads(XmlNode node)
        {
            string href, index, localFilePath;
            ExtractInfo(node, out href, out index, out localFilePath);

            // Exactly one preload is returned, and the node's index value is passed in the Preload
            // title slot.
            Preload[] preloads = new Preload[1];
            preloads[0] = new Preload(localFilePath, index);

            return preloads;
        }

        void OnContentRetrieved(ContentHandlerArgs args)
        {
            // Only a Complete status leads to display, but progress is reported for every status.
            if (args.RetrievalStatus == RetrievalStatus.Complete)
            {
                lastHandlerArgs = args;
                // WPF elements may only be changed on their dispatcher's thread, so loading the
                // bitmap is queued there rather than done in the callback.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(OnContentLoaded));
            }
            ViewerFactory.DoProgress(this, args);
        }

        void OnContentLoaded()
        {
            try
            {
                // The full path combines the resolved source path from the last completed
                // retrieval with the relative local path.
                string filepath = Paths.ExpandPath(lastHandlerArgs.ContentSource.ResolvedPath, localFilepath);
                BitmapImage bitmapImage = new BitmapImage(new Uri(filepath));

                // Capping the maximum size at the bitmap's own size keeps the image from being
                // stretched larger than it is.
                image.MaxWidth = bitmapImage.Width;
                image.MaxHeight = bitmapImage.Height;
                image.Source = bitmapImage;

                Visibility = Visibility.Visible;
                // Viewing time starts only once the image is actually shown; the empty catch above
                // leaves beginTime unset if loading fails, so Score posts nothing.
                beginTime = DateTime.Now;
            }
            catch
            {
            }
        }

        public void Stop()
        {
            endTime = DateTime.Now;
        }

        public void Score()
        {
            if (node != null && beginTime.HasValue && endTime.HasValue && endTime.Value > beginTime.Value)
            {
                // Seconds are rounded to a whole number and capped at five minutes. For example,
                // 450.6 s becomes 451, which is then reduced to 300.
                uint elapsedTime = Convert.ToUInt32(endTime.Value.Subtract(beginTime.Value).TotalSeconds);
                if (elapsedTime > 300) elapsedTime = 300;

                // A required score of 0 and an achieved score of 1 are posted, so having viewed
                // the image counts as a full score.
                Scores.PostScore(node, 0f, 1f, elapsedTime);
            }
        }

        #region IPrint Members

        public void Print()
        {
            // The control is visible only after a successful load, so lastHandlerArgs is set
            // whenever printing proceeds.
            if (this.IsVisible)
            {
                System.Windows.Forms.PrintDialog printDig = new System.Windows.Forms.PrintDialog();
                System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();

                printDig.Document = printDoc;
                printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDoc_PrintPage);

                if (printDig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    printDoc.Print();
            }
        }

        private void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            string filepath = Paths.ExpandPath(lastHandlerArgs.ContentSource.ResolvedPath, localFilepath);
            // The file is read again from disk through System.Drawing, because the WPF BitmapImage
            // cannot be drawn on a Windows Forms print page.
            System.Drawing.Image mImage = System.Drawing.Image.FromFile(filepath);

            int mWidth = mImage.Width;
            int mHeight = mImage.Height;

            int newImageWitdth;
            int newImageHeight;
            // The first pass fits the longer side of the image to the matching margin side and
            // keeps the aspect ratio.
            if (mWidth >= mHeight)
            {
                newImageWitdth = ev.MarginBounds.Width;
                newImageHeight = Convert.ToInt32(Convert.ToDouble(newImageWitdth) * (Convert.ToDouble(mHeight) / Convert.ToDouble(mWidth)));
            }
            else
            {
                newImageHeight = ev.MarginBounds.Height;
                newImageWitdth = Convert.ToInt32(Convert.ToDouble(newImageHeight) * (Convert.ToDouble(mWidth) / Convert.ToDouble(mHeight)));
            }

            // The second pass handles the case where the first fit overflows the other side. For
            // example, a 1000x900 image in a 650x500 margin first becomes 650x585, then 556x500.
            if (newImageHeight > ev.MarginBounds.Height)
            {
                newImageHeight = ev.MarginBounds.Height;
                newImageWitdth = Convert.ToInt32(Convert.ToDouble(newImageHeight) * (Convert.ToDouble(mWidth) / Convert.ToDouble(mHeight)));
            }
            else if (newImageWitdth > ev.MarginBounds.Width)
            {
                newImageWitdth = ev.MarginBounds.Width;
                newImageHeight = Convert.ToInt32(Convert.ToDouble(newImageWitdth) * (Convert.ToDouble(mHeight) / Convert.ToDouble(mWidth)));
            }

            // The image is drawn at the graphics origin, not at the margin's left or top.
            ev.Graphics.DrawImage(mImage, 0, 0, newImageWitdth, newImageHeight);
        }

        #endregion
    }
}
