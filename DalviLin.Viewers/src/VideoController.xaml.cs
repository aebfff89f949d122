using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DalviLin.Viewers
{
    /// <summary>
    /// The play bar under a video: play or pause, stop, previous and next chapter, the chapter
    /// menu, captions and the position.
    /// </summary>
    public partial class VideoController : UserControl
    {
        VideoCtl video;

        public VideoController()
        {
            InitializeComponent();
        }

        public void Connect(VideoViewer viewer)
        {
            // Drops the handlers on any VideoCtl connected before, so a bar reused for another
            // viewer never gets events from two videos.
            Disconnect();

            video = viewer.Video;
            video.TrackChange += OnTrackChange;
            video.MediaStarted += OnMediaStateChanged;
            video.MediaStopped += OnMediaStateChanged;
            // The events fire only on a change, so the button text and the captions state are set
            // here once for the state the video is already in.
            OnMediaStateChanged(video, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (video == null)
                return;

            video.TrackChange -= OnTrackChange;
            video.MediaStarted -= OnMediaStateChanged;
            video.MediaStopped -= OnMediaStateChanged;
            video = null;
        }

        void OnTrackChange(object sender, VideoCtl.TrackChangeArgs args)
        {
            // While the user drags the thumb it holds the mouse capture, so playback updates do
            // not pull it back; the dropped value is sent in track_DragCompleted.
            if (!track.IsMouseCaptureWithin)
                track.Value = args.PositionValue;
            timeLabel.Text = args.PositionString;
        }

        /// <summary>
        /// Captions can be shown once the caption file has loaded with the media.
        /// </summary>
        void OnMediaStateChanged(object sender, EventArgs e)
        {
            bPlay.Content = video.VideoState == VideoState.Playing ? "Pause" : "Play";
            bCaptions.IsEnabled = video.ClosedCaptioningLoaded;
        }

        void bPlay_Click(object sender, RoutedEventArgs e)
        {
            // Both Paused and Stopped count as not playing, so either one starts playback.
            if (video.VideoState == VideoState.Playing)
                video.Pause();
            else
                video.Play();
        }

        void bStop_Click(object sender, RoutedEventArgs e)
        {
            video.StopVideo();
        }

        void bBack_Click(object sender, RoutedEventArgs e)
        {
            video.GoBack();
        }

        void bForward_Click(object sender, RoutedEventArgs e)
        {
            video.GoForward();
        }

        void bMenu_Click(object sender, RoutedEventArgs e)
        {
            // The menu opens at the button's lower left corner, in screen coordinates, and the
            // position is cut to whole pixels for the WinForms point.
            Point p = bMenu.PointToScreen(new Point(0, bMenu.ActualHeight));
            video.ShowMenu(new System.Drawing.Point((int)p.X, (int)p.Y));
        }

        void bCaptions_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an unset state counts as captions off.
            video.ClosedCaptioning = bCaptions.IsChecked == true;
        }

        void track_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The slider value is cut to a whole number before it is sent to the video.
            video.SetTrackValue((int)track.Value);
        }
    }
}
