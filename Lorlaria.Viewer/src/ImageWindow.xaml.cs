/*
 * Window that shows one image at its native pixel size. It sizes itself around the image, capped
 * to the primary screen's working area. Its close button ends the window whether or not it was
 * opened as a dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lorlaria.Data;
using DalviLin.Controls;
using Allador.Util;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : Window
    {
        public ImageWindow(string imagePath)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, IconImage);
        
            // The path must be absolute, because a relative path makes the Uri constructor throw.
            System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath, UriKind.Absolute));
            ContentImage.Source = img;
            ContentImage.Width = img.PixelWidth;
            ContentImage.MinWidth = img.PixelWidth;
            ContentImage.MaxWidth = img.PixelWidth;
            ContentImage.Height = img.PixelHeight;
            ContentImage.MinHeight = img.PixelHeight;
            ContentImage.MaxHeight = img.PixelHeight;
            ContentImage.Stretch = Stretch.UniformToFill;

            // Example: a 2000×900 image on a 1920×1040 working area gives a width of 1920 and a
            // height of 972.
            double width = img.PixelWidth + 52;
            if (width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

            double height = img.PixelHeight + 72;
            if (height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            // Below 400 wide, the minimum width is held at no less than 125, and WPF's MinWidth
            // overrides any smaller Width.
            if (width < 100 + 300f)
                this.MinWidth = width < 125 ? 125 : width;

            if (height < 300)
                this.MinHeight = height;

            this.Width = width;
            this.Height = height;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws unless the window was opened with ShowDialog, so the
                // catch closes a modeless window instead.
                DialogResult = true;
            }
            catch
            {
                Close();
            }
        }
    }
}
