/*
 * Shows a TextElement's text, stored as FlowDocument XAML, together with an optional image inside
 * a panel whose orientation and child order follow the element's image dock side. Reload runs on
 * each DataContext change: it parses the text and loads the image, resolving relative names
 * against the exam file's folder. UpdateImageLayout splits the available width between image and
 * text. The layout-updated handler calls it again whenever the panel width differs from the last
 * width it used. GetDesiredSize searches for the narrowest text width that keeps the text's
 * unconstrained height, then adds the image's size on its docked side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;


namespace Lorlaria.Viewer
{
    /// <summary>
    /// Interaction logic for TextRegionViewer.xaml
    /// </summary>
    public partial class TextRegionViewer : UserControl
    {
        public TextRegionViewer()
        {
            InitializeComponent();

            // TextView is made focusable only when a current exam exists and runs in debug mode;
            // otherwise the markup's setting stays.
            if (Lorlaria.Data.Exam.Current != null && 
                Lorlaria.Data.Exam.Current.DebugMode)
            {
                TextView.Focusable = true;
            }
        }

        /// <summary>
        /// True when the bound element names an image file but no image is loaded, for example
        /// after Reload could not find the resolved file.
        /// </summary>
        public bool IsWaitingForImages {
            get { return DataContext is Lorlaria.Data.TextElement && !String.IsNullOrEmpty(((Lorlaria.Data.TextElement)DataContext).ImageFilename) && ImageView.Source == null; 
}
        }

        /// <summary>
        /// Any DataContext change rebuilds text and image from the new element.
        /// </summary>
        private void tbText_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// A missing element or null text gives an empty document and returns before the image
        /// step, so the previous image source is left as it was.
        /// </summary>
        public void Reload()
        {
            Lorlaria.Data.TextElement te = this.DataContext as Lorlaria.Data.TextElement;

            if (te == null || te.Text == null)
            {
                TextView.Document = new FlowDocument();
                return;
            }

            // The text must be a XAML FlowDocument; it is encoded to UTF-8 bytes so XamlReader can
            // read it from a stream, and any other root type makes the cast throw.
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(te.Text);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                TextView.Document = (FlowDocument)XamlReader.Load(ms);
            }

            bool bImageExists = !String.IsNullOrEmpty(te.ImageFilename);
            string imgFilename = String.Empty;
            if (bImageExists)
            {
                imgFilename = te.ImageFilename;
                // Relative names are joined to the folder of the exam file, taken from the
                // element's database, else its owner's, else the current exam's file name; e.g.
                // pics/a.png with exam file exams/x.db becomes exams/pics/a.png.
                if (!Path.IsPathRooted(imgFilename))
                {
                    XSimDb.SimDb exam = te.Database != null ? te.Database : te.Owner.Database;
                    String examFilename = exam != null ? Lorlaria.Data.Exam.GetPathFromDB(exam) : Lorlaria.Data.Exam.Current.Filename;
                    if (examFilename != null)
                        imgFilename = Path.Combine(Path.GetDirectoryName(examFilename), imgFilename);
                }
                // Only a file that exists at the resolved path is loaded; otherwise the image is
                // cleared.
                bImageExists = File.Exists(imgFilename);
            }
            if (bImageExists)
            {
                BitmapImage bmp = new BitmapImage(new Uri("file://" + imgFilename));
                ImageView.Source = bmp;
            }
            else
            {
                ImageView.Source = null;
            }
        }

        /// <summary>
        /// Width used by the last layout; -1 means none yet, so the first positive panel width
        /// always triggers a relayout.
        /// </summary>
        private double LastLayoutWidth = -1;

        /// <summary>
        /// Public entry point that also measures and arranges the image at once.
        /// </summary>
        public void UpdateImageLayout(double ctlWidth)
        {
            UpdateImageLayout(ctlWidth, true);
        }

        /// <summary>
        /// LastLayoutWidth is recorded first, even when the method then returns early.
        /// </summary>
        private void UpdateImageLayout(double ctlWidth, bool measureArrange)
        {
            LastLayoutWidth = ctlWidth;

            if (ImageView == null)
                return;

            Lorlaria.Data.TextElement te = (Lorlaria.Data.TextElement)this.DataContext;
            if (te == null)
                return;

            // Top and Bottom stack the image above or below the text, capped at its pixel width;
            // Left and Right place it beside the text at the smaller of its pixel width and half
            // the control width, giving the text the rest minus the 4-unit gap.
            switch (te.ImageDock)
            {
                case System.Windows.Controls.Dock.Top:
                    ImageLayoutPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                    ImageLayoutPanel.Children.Remove(ImageView);
                    ImageLayoutPanel.Children.Insert(0, ImageView);
                    ImageView.Margin = new Thickness(0, 0, 0, 4);
                    if (ImageView.Source != null)
                        ImageView.MaxWidth = ((BitmapImage)ImageView.Source).PixelWidth;
                    break;
                case System.Windows.Controls.Dock.Bottom:
                    ImageLayoutPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                    ImageLayoutPanel.Children.Remove(ImageView);
                    ImageLayoutPanel.Children.Add(ImageView);
                    ImageView.Margin = new Thickness(0, 4, 0, 0);
                    if (ImageView.Source != null)
                        ImageView.MaxWidth = ((BitmapImage)ImageView.Source).PixelWidth;
                    break;
                case System.Windows.Controls.Dock.Left:
                    ImageLayoutPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    ImageLayoutPanel.Children.Remove(ImageView);
                    ImageLayoutPanel.Children.Insert(0, ImageView);
                    ImageView.Margin = new Thickness(0, 0, 4, 0);
                    // Example: a control 600 wide and an image 400 pixels wide give the image 300
                    // and the text at least 296; a 200-pixel image gets 200 and the text 396.
                    ImageView.MaxWidth = (ImageView.Source != null && ((BitmapImage)ImageView.Source).PixelWidth < ctlWidth * 0.5
                        ? ((BitmapImage)ImageView.Source).PixelWidth
                        : ctlWidth * 0.5);
                    ImageView.MinWidth = ImageView.MaxWidth;

                    double dblRtbWidth = ctlWidth - ImageView.MaxWidth - 4;
                    // A very narrow control would make the remainder negative, so it is floored at
                    // 0.
                    if (dblRtbWidth < 0) dblRtbWidth = 0;

                    TextView.MinWidth = dblRtbWidth;
                    break;
                case System.Windows.Controls.Dock.Right:
                    ImageLayoutPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    ImageLayoutPanel.Children.Remove(ImageView);
                    ImageLayoutPanel.Children.Add(ImageView);
                    ImageView.Margin = new Thickness(4, 0, 0, 0);
                    ImageView.MaxWidth = (ImageView.Source != null && ((BitmapImage)ImageView.Source).PixelWidth < ctlWidth * 0.5
                        ? ((BitmapImage)ImageView.Source).PixelWidth
                        : ctlWidth * 0.5);

                    dblRtbWidth = ctlWidth - ImageView.MaxWidth - 4;
                    if (dblRtbWidth < 0) dblRtbWidth = 0;

                    TextView.MinWidth = dblRtbWidth;
                    break;
            }

            ImageView.Visibility = Visibility.Visible;

            // Measuring and arranging here sets the image's ActualWidth and ActualHeight, which
            // GetDesiredSize reads, without waiting for a layout pass; an infinite MaxWidth falls
            // back to the control width.
            if (measureArrange == true)
            {
                // Size rejects negative values, so a negative width is raised to 0.
                if (ctlWidth < 0) ctlWidth = 0;

                ImageView.Measure(new Size(Double.IsInfinity(ImageView.MaxWidth) ? ctlWidth : ImageView.MaxWidth, Int32.MaxValue));
                ImageView.Arrange(new Rect(new Point(0, 0), new Size(Double.IsInfinity(ImageView.MaxWidth) ? ctlWidth : ImageView.MaxWidth, Int32.MaxValue)));
            }
        }

        /// <summary>
        /// Lays out again only when an image is shown and the panel has a positive width that
        /// differs from the last one used; passing false leaves measuring to the layout pass
        /// already running.
        /// </summary>
        private void spData_LayoutUPdated(object sender, EventArgs e)
        {
            if (ImageView.Source != null && ImageLayoutPanel.ActualWidth > 0 && ImageLayoutPanel.ActualWidth != LastLayoutWidth)
            {
                UpdateImageLayout(ImageLayoutPanel.ActualWidth, false);
            }
        }

        /// <summary>
        /// Returns the narrowest text width, at most maxWidth, whose height does not exceed the
        /// height at unlimited width, with that height, plus the image's size on its docked side;
        /// TextView.MinWidth ends at 10.
        /// </summary>
        public System.Windows.Size GetDesiredSize(double maxWidth)
        {
            // A huge minimum width gives the reference height of the text with no width
            // constraint.
            TextView.MinWidth = Double.MaxValue;
            TextView.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            double initialHeight = TextView.DesiredSize.Height;

            double dblMinWidth;

            // A negative maxWidth yields a zero size.
            if (maxWidth < 0)
            {
                TextView.MinWidth = 10;
                return new Size(0, 0);
            }

            // Coarse pass tries maxWidth, maxWidth-5 and so on while the height stays at the
            // reference; dblMinWidth keeps the last width that did not grow it, or maxWidth+5 if
            // maxWidth already did.
            dblMinWidth = maxWidth + 5;
            do
            {
                double dblTryWidth = dblMinWidth - 5;
                TextView.MinWidth = dblTryWidth;
                TextView.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                if (TextView.DesiredSize.Height > initialHeight)
                {
                    break;
                }
                dblMinWidth = dblTryWidth;
            } while (dblMinWidth > 10);
            // Fine pass, skipped when the coarse pass reached 10: from the failing width it steps
            // up by 1 until the height is back; e.g. maxWidth 300 growing first at 180 leaves 185,
            // then tries 181, 182 and stops at the first that fits.
            if (dblMinWidth > 10)
            {
                dblMinWidth = dblMinWidth - 5;
                do
                {
                    dblMinWidth = dblMinWidth + 1;
                    TextView.MinWidth = dblMinWidth;
                    TextView.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                } while (TextView.DesiredSize.Height > initialHeight);
            }
            // Clamps to the range 10 to maxWidth; if even maxWidth grows the height, the fine pass
            // climbs past it and this brings it back.
            if (dblMinWidth < 10) dblMinWidth = 10;
            if (dblMinWidth > maxWidth) dblMinWidth = maxWidth;
            TextView.MinWidth = dblMinWidth;
            TextView.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            double fltHeight = TextView.DesiredSize.Height;
            TextView.MinWidth = 10;

            if (ImageView.Source != null)
            {
                Lorlaria.Data.TextElement te = (Lorlaria.Data.TextElement)DataContext;

                // The image's width adds to the result when docked beside the text, its height
                // when stacked; both come from its last arrange.
                if (te.ImageDock == System.Windows.Controls.Dock.Left || te.ImageDock == System.Windows.Controls.Dock.Right)
                    dblMinWidth += ImageView.ActualWidth;
                if (te.ImageDock == System.Windows.Controls.Dock.Top || te.ImageDock == System.Windows.Controls.Dock.Bottom)
                    fltHeight += ImageView.ActualHeight;
            }
            return new Size(dblMinWidth, fltHeight);
        }
    }
}
