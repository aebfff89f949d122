/*
 * A WinForms user control, placed in a WPF WindowsFormsHost, plays one video through an ActiveX
 * media player with its own UI hidden, and shows a two-line caption band under the picture.
 * LoadMedia loads a caption document and a chapter list, rebuilds the context menu so each item's
 * Tag holds a start time in seconds, and then calls PlayFile. GoBack, GoForward and menu clicks
 * seek by those Tags. Player state and position events, plus a 500 ms timer, call UpdatePosition,
 * which raises TrackChange and also advances the caption lines. ResizeVideo sizes the control and
 * the host's minimums from the media's native size, fitting it inside the host's maximums.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AxWMPLib;
using Allador.Util;
using WMPLib;
using WPFWinFormsIntegration = System.Windows.Forms.Integration;

namespace DalviLin.Viewers
{
    public class VideoCtl : UserControl
    {

        #region Declarations

        /// <summary>
        /// Host of this control, set only in the constructor. ResizeVideo uses its
        /// MaxWidth/MaxHeight as the bounding box and writes MinWidth/MinHeight so the host grows
        /// to the video.
        /// </summary>
        internal readonly WPFWinFormsIntegration.WindowsFormsHost mWfHost;
        /// <summary>
        /// When true, ResizeVideo scales the video up to the host's maximum box even when the
        /// native size already fits.
        /// </summary>
        internal bool mMaximized;
        /// <summary>
        /// Media created by PlayFile; stays null until then, which makes OptimalVideoSize null.
        /// </summary>
        internal IWMPMedia mMedia;
        /// <summary>
        /// Latch so MediaPropsAvailable fires at most once; ResizeVideo sets it and nothing in this
        /// class clears it.
        /// </summary>
        internal bool mMediaPropsRaised;
        /// <summary>
        /// Caption document loaded by LoadMedia from ccPath; read by the timer tick only while
        /// ClosedCaptioning is on.
        /// </summary>
        internal SAMIDocument mCaptions;
        internal VideoState mVideoState = VideoState.Stopped;

        /// <summary>
        /// Rolling caption pair: index 0 holds the previous caption and index 1 the current one.
        /// The timer joins them with CRLF into the label.
        /// </summary>
        internal string[] mCaptionLines = new string[]
        {
            "",
            ""
        };

        /// <summary>
        /// Caption index last shown; -1 means none, so the first caption after a stop always counts
        /// as a change. It is reset only in the Stopped state.
        /// </summary>
        internal int mCaptionIndex = -1;

        /// <summary>
        /// Backing delegates for the events below; they are invoked directly from the field.
        /// </summary>
        internal EventHandler mMediaPropsAvailable;
        internal EventHandler mMediaStarted;
        internal EventHandler mMediaStopped;

        /// <summary>
        /// Playback position as a rounded percentage of duration. It is written by UpdatePosition
        /// and by SetTrackValue.
        /// </summary>
        internal int mTrackValue;
        #endregion
        #region Properties

        /// <summary>
        /// Native pixel size of the loaded media, with X as width and Y as height.
        /// </summary>
        public System.Windows.Point? OptimalVideoSize
        {
            get
            {
                if (mMedia == null)
                    return null;

                return new System.Windows.Point(mMedia.imageSourceWidth, mMedia.imageSourceHeight);
            }
        }

        /// <summary>
        /// Blanks the label and swaps in a fresh two-line buffer. It leaves mCaptionIndex as it is.
        /// </summary>
        private void ClearCaptions()
        {
            lblClosedCaptioning.Text = string.Empty;
            mCaptionLines = new[]
            {
                "",
                ""
            };
        }

        /// <summary>
        /// Hiding the panel also clears the captions. Any change re-runs ResizeVideo because the
        /// visible panel adds 50 pixels to the height.
        /// </summary>
        public bool ClosedCaptioning
        {
            get { return pnlCC.Visible; }
            set
            {
                pnlCC.Visible = value;

                if (!pnlCC.Visible)
                    ClearCaptions();
                ResizeVideo();
            }
        }

        /// <summary>
        /// True only when a caption document exists and reports itself loaded.
        /// </summary>
        public bool ClosedCaptioningLoaded
        {
            get { return ((mCaptions != null) && mCaptions.Loaded); }
        }

        /// <summary>
        /// Setting it re-runs ResizeVideo so the scale-to-maximum rule applies at once.
        /// </summary>
        public bool Maximized
        {
            get { return mMaximized; }
            set
            {
                mMaximized = value;
                ResizeVideo();
            }
        }

        public VideoState VideoState { get { return mVideoState; } }

        #endregion
        #region Events

        /// <summary>
        /// Fires when media properties become available
        /// </summary>
        public event EventHandler MediaPropsAvailable
        {
            // Lock-free subscribe: build a combined delegate, then CompareExchange it into the
            // field. If another thread changed the field meanwhile, retry with the new value so no
            // subscription is lost. Every accessor below repeats this pattern.
            add
            {
                EventHandler current = mMediaPropsAvailable;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaPropsAvailable, updated, original);
                } while ((current != original));
            }

            // Mirrors add with Delegate.Remove; removing a handler that is not subscribed leaves
            // the list unchanged.
            remove
            {
                EventHandler current = mMediaPropsAvailable;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaPropsAvailable, updated, original);
                } while ((current != original));
            }
        }

        /// <summary>
        /// Fires when the media starts playing
        /// </summary>
        public event EventHandler MediaStarted
        {
            add
            {
                EventHandler current = mMediaStarted;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaStarted, updated, original);
                } while ((current != original));
            }

            remove
            {
                EventHandler current = mMediaStarted;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaStarted, updated, original);
                } while ((current != original));
            }
        }

        /// <summary>
        /// Fires when the media stops playing
        /// </summary>
        public event EventHandler MediaStopped
        {
            add
            {
                EventHandler current = mMediaStopped;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaStopped, updated, original);
                } while ((current != original));
            }

            remove
            {
                EventHandler current = mMediaStopped;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler) Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mMediaStopped, updated, original);
                } while ((current != original));
            }
        }

        /// <summary>
        /// Fires when the media track changes
        /// </summary>
        public event TrackChangeHandler TrackChange
        {
            // Backed by mTrackChange, which is declared beside the TrackChangeHandler delegate
            // further down.
            add
            {
                TrackChangeHandler current = mTrackChange;
                TrackChangeHandler original;
                do
                {
                    original = current;
                    TrackChangeHandler updated = (TrackChangeHandler) Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mTrackChange, updated, original);
                } while ((current != original));
            }

            remove
            {
                TrackChangeHandler current = mTrackChange;
                TrackChangeHandler original;
                do
                {
                    original = current;
                    var updated = (TrackChangeHandler) Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref mTrackChange, updated, original);
                } while ((current != original));
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Stops playback, then detaches and disposes the ActiveX wrapper and releases its COM
        /// object. Errors are swallowed. Afterwards wmPlayer is null, so among the methods here
        /// only ResizeVideo() and UpdatePosition check for that before using it.
        /// </summary>
        public void CloseMedia()
        {
            try
            {
                wmPlayer.Ctlcontrols.stop();
                // The OCX reference is taken before Dispose so it can still be released once the
                // wrapper is gone.
                object ocx = wmPlayer.GetOcx();
                wmPlayer.Parent = null;
                wmPlayer.Dispose();
                wmPlayer = null;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ocx);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raises the event with fresh EventArgs when any handler is attached.
        /// </summary>
        private void OnMediaStarted()
        {
            if (mMediaStarted != null)
                mMediaStarted.Invoke(this, new EventArgs());
        }

        private void OnMediaStopped()
        {
            if (mMediaStopped != null)
                mMediaStopped.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Finds the last chapter, in menu order, that starts more than 3 seconds before the
        /// current position, or 0 when there is none. With chapters at 0, 60 and 120: at 62 s, 60
        /// is only 2 s back, so the target is 0; at 125 s the target is 120. This picks the nearest
        /// earlier chapter only when the menu is in ascending order.
        /// </summary>
        public void GoBack()
        {
            double position = wmPlayer.Ctlcontrols.currentPosition;
            double target = 0.0;
            foreach (ToolStripItem item in cmVideo.Items)
            {
                double start = Convert.ToDouble(item.Tag);
                if (start < position && position - start > 3.0)
                    target = start;
            }
            // Pause, seek, then resume only if it was playing, so a seek made while paused stays
            // paused. The same sequence is used by GoForward, tsItem_Click and SetTrackValue.
            bool wasPlaying = wmPlayer.playState == WMPPlayState.wmppsPlaying;
            wmPlayer.Ctlcontrols.pause();
            wmPlayer.Ctlcontrols.currentPosition = target;
            if (wasPlaying)
                wmPlayer.Ctlcontrols.play();
        }

        /// <summary>
        /// Seeks to the first chapter in menu order that starts strictly after the position. With
        /// chapters 0, 60 and 120, 62 s goes to 120, while 130 s finds none and leaves the position
        /// unchanged. A found start of 0 or less also causes no seek.
        /// </summary>
        public void GoForward()
        {
            double position = wmPlayer.Ctlcontrols.currentPosition;
            double target = 0.0;
            foreach (ToolStripItem item in cmVideo.Items)
            {
                double start = Convert.ToDouble(item.Tag);
                if (start <= position)
                    continue;
                target = start;
                break;
            }
            if (target <= 0.0)
                return;
            bool wasPlaying = wmPlayer.playState == WMPPlayState.wmppsPlaying;
            wmPlayer.Ctlcontrols.pause();
            wmPlayer.Ctlcontrols.currentPosition = target;
            if (wasPlaying)
                wmPlayer.Ctlcontrols.play();
        }

        /// <summary>
        /// Runs in order: caption document, chapter menu, context-menu rebuild, first-play flag,
        /// then PlayFile. Any exception is swallowed and skips every later step, so a failing
        /// caption load leaves the old menu and video in place.
        /// </summary>
        public void LoadMedia(string videoPath, string menuPath, string ccPath)
        {
            Refresh();
            try
            {
                mCaptions = new SAMIDocument(ccPath);
                // VideoMenu replaces menuPath's extension with .mnu and yields an empty list when
                // that file is missing or unreadable.
                var menu = new VideoMenu(menuPath);
                cmVideo.Items.Clear();
                foreach (VideoMenuItem menuItem in menu.Items)
                {
                    ToolStripItem item = cmVideo.Items.Add(menuItem.Title);
                    item.Tag = menuItem.Start;
                    item.Click += tsItem_Click;
                }

                // Makes UpdatePosition nudge the player's size once, when the position first moves
                // past zero.
                mFirstPlay = true;
                PlayFile(videoPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pauses unconditionally, unlike PauseMedia, which toggles.
        /// </summary>
        public void Pause()
        {
            wmPlayer.Ctlcontrols.pause();
        }

        /// <summary>
        /// Toggles playback: any state other than Playing, including stopped or ready, starts it.
        /// </summary>
        public void PauseMedia()
        {
            if (wmPlayer.playState != WMPPlayState.wmppsPlaying)
                wmPlayer.Ctlcontrols.play();
            else
                wmPlayer.Ctlcontrols.pause();
        }

        /// <summary>
        /// From Paused it records the position, stops, restores the position, plays and repaints
        /// the player. From any other state it simply plays.
        /// </summary>
        public void Play()
        {
            if (mVideoState == VideoState.Paused)
            {
                double position = wmPlayer.Ctlcontrols.currentPosition;
                wmPlayer.Ctlcontrols.stop();
                wmPlayer.Ctlcontrols.currentPosition = position;
                wmPlayer.Ctlcontrols.play();
                wmPlayer.Refresh();
            }
            else
            {
                wmPlayer.Ctlcontrols.play();
            }
        }

        /// <summary>
        /// Sizes the control from the new media before assigning it as current. For a first file,
        /// currentMedia is still null at that point, so ResizeVideo sees a size of zero; the
        /// Playing state change resizes again later. It ends by pushing an initial TrackChange.
        /// </summary>
        public void PlayFile(string filename)
        {
            mMedia = wmPlayer.newMedia(filename);
            ResizeVideo(mMedia);
            wmPlayer.currentMedia = mMedia;
            UpdatePosition();
        }

        /// <summary>
        /// Skips resizing when the player has been closed or has no current media.
        /// </summary>
        public void ResizeVideo()
        {
            if (wmPlayer != null && wmPlayer.currentMedia != null)
                ResizeVideo(wmPlayer.currentMedia);
        }

        /// <summary>
        /// Height includes the 50-pixel caption band when that band is visible. Example: a 640x480
        /// video with captions needs 640x530. In an 800x600 host that is not maximized, it fits and
        /// keeps that size. When maximized, the landscape branch sets width to 800 and height to
        /// round(800*530/640) = 662, which is then clamped to 600. The portrait branch does not
        /// clamp width.
        /// </summary>
        public void ResizeVideo(IWMPMedia media)
        {
            int width = 0;
            int height = 0;
            int captionHeight = pnlCC.Visible ? 50 : 0;
            if (wmPlayer.currentMedia != null)
            {
                width = media.imageSourceWidth;
                height = media.imageSourceHeight + captionHeight;

                if ((width > 0) && (height > 0) && !mMediaPropsRaised)
                {
                    mMediaPropsRaised = true;
                    if (mMediaPropsAvailable != null)
                        mMediaPropsAvailable.Invoke(this, new EventArgs());
                }
            }
            // Resizes only when the control has a parent and the host's maximums are finite;
            // otherwise the native size only feeds the event.
            if (Parent != null && !double.IsPositiveInfinity(mWfHost.MaxWidth) && !double.IsPositiveInfinity(mWfHost.MaxHeight))
            {
                if ((width > 0) && (height > 0))
                {

                    int newWidth = width;
                    int newHeight = height;
                    if ((newWidth > mWfHost.MaxWidth) || (newHeight > mWfHost.MaxHeight) || mMaximized)
                    {
                        if (width >= height)
                        {
                            newWidth = (int)mWfHost.MaxWidth;
                            newHeight = Convert.ToInt32(Convert.ToDouble(newWidth)*(Convert.ToDouble(height)/Convert.ToDouble(width)));
                            if (newHeight > (int)mWfHost.MaxHeight)
                                newHeight = (int)mWfHost.MaxHeight;
                        }
                        else
                        {
                            newHeight = (int)mWfHost.MaxHeight;
                            newWidth = Convert.ToInt32(Convert.ToDouble(newHeight)*(Convert.ToDouble(width)/Convert.ToDouble(height)));
                        }
                    }
                    mWfHost.MinWidth = newWidth;
                    mWfHost.MinHeight = newHeight;
                    Width = newWidth;
                    Height = newHeight;

                    //CC bounds
                    if (Width >= 800)
                    {
                        lblClosedCaptioning.Font = ChangeFontSize(lblClosedCaptioning.Font, 14);
                        lblClosedCaptioning.SetBounds(pnlCC.Width/2 - 250, 0, 500, 50);
                    }
                    else
                    {
                        lblClosedCaptioning.Font = ChangeFontSize(lblClosedCaptioning.Font, 12);
                        lblClosedCaptioning.SetBounds(pnlCC.Width/2 - 200, 0, 400, 50);
                    }
                    pnlCC.Height = 50;
                }
                else
                {
                    // With no usable media size, the control and the host minimums collapse to
                    // zero until one is reported.
                    mWfHost.MinWidth = 0;
                    mWfHost.MinHeight = 0;
                    Width = 0;
                    Height = 0;
                }
            }
        }

        /// <summary>
        /// Returns the same Font instance when it is null or already the requested size. Otherwise
        /// it returns a new Font that keeps the family, style, unit, charset and vertical flag.
        /// </summary>
        public static Font ChangeFontSize(Font font, float fontSize)
        {
            if (font != null)
            {
                float currentSize = font.Size;
                if (currentSize != fontSize)
                {
                    font = new Font(font.Name, fontSize, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                }
            }

            return font;
        }


        /// <summary>
        /// Shows the closed captioning
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Every 500 ms: refresh the position, then, while captions are on and playing, fetch
            // the caption at the current time and its index. Any exception is swallowed, including
            // the one raised when ClosedCaptioning is on but no caption document is loaded.
            try
            {
                UpdatePosition();
                if (ClosedCaptioning && mVideoState == VideoState.Playing)
                {
                    int captionIndex;
                    string caption = mCaptions.ShowCaption(wmPlayer.Ctlcontrols.currentPosition, out captionIndex);
                    // Trailing CR/LF is trimmed so joining with a single CRLF yields exactly two
                    // lines.
                    string line = caption.TrimEnd('\r', '\n');
                    int firstIndex;
                    if (mCaptionIndex != captionIndex)
                    {
                        // On index 1, the upper line is refetched as the caption at time 0 instead
                        // of shifted up. For any other new index, the old current line moves up
                        // and the new caption takes the lower line.
                        if (captionIndex == 1)
                        {
                            mCaptionLines[0] = mCaptions.ShowCaption(0, out firstIndex).TrimEnd('\r', '\n');
                            mCaptionLines[1] = line;
                        }
                        else
                        {
                            mCaptionLines[0] = mCaptionLines[1];
                            mCaptionLines[1] = line;
                        }
                        mCaptionIndex = captionIndex;
                    }
                    lblClosedCaptioning.Text = mCaptionLines[0] + "\r\n" + mCaptionLines[1];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Seeks to the clicked item's Tag, its chapter start in seconds, and keeps the play or
        /// pause state.
        /// </summary>
        private void tsItem_Click(object sender, EventArgs e)
        {
            bool wasPlaying = wmPlayer.playState == WMPPlayState.wmppsPlaying;
            wmPlayer.Ctlcontrols.pause();
            wmPlayer.Ctlcontrols.currentPosition = Convert.ToDouble(((ToolStripItem) sender).Tag);
            if (wasPlaying)
                wmPlayer.Ctlcontrols.play();
        }

        public void StopVideo()
        {
            wmPlayer.Ctlcontrols.stop();
        }

        public void ShowMenu(Point p)
        {
            cmVideo.Show(p);
        }

        /// <summary>
        /// Treats newValue as a percentage of duration and rounds the result to whole seconds.
        /// Duration 200 with 25 gives 50; duration 95 with 33 gives 31.35, which rounds to 31. It
        /// needs current media, because a null currentMedia throws.
        /// </summary>
        public void SetTrackValue(int newValue)
        {
            lock (this)
            {
                mTrackValue = newValue;
                double duration = wmPlayer.currentMedia.duration;
                double position = Convert.ToInt64(Convert.ToDouble(duration)*(Convert.ToDouble(mTrackValue)/100.0));
                bool wasPlaying = wmPlayer.playState == WMPPlayState.wmppsPlaying;
                wmPlayer.Ctlcontrols.pause();
                wmPlayer.Ctlcontrols.currentPosition = position;
                if (wasPlaying)
                    wmPlayer.Ctlcontrols.play();
            }
        }

        /// <summary>
        /// PositionValue is the percentage; PositionString is the player's formatted current time
        /// and duration joined by a slash.
        /// </summary>
        public class TrackChangeArgs : EventArgs
        {
            public string PositionString;
            public int PositionValue;

            public TrackChangeArgs(int positionValue, string positionString)
            {
                PositionValue = positionValue;
                PositionString = positionString;
            }
        }

        public delegate void TrackChangeHandler(object sender, TrackChangeArgs args);

        /// <summary>
        /// Backing delegate for the TrackChange event.
        /// </summary>
        internal TrackChangeHandler mTrackChange;

        /// <summary>
        /// Sets the position of the current file
        /// </summary>
        private void UpdatePosition()
        {
            // Computes the percentage as position/duration*100, rounded, or 0 when either is zero
            // or the division fails. Example: 30 s of 120 s gives 25. TrackChange is raised on
            // every call, even when the value has not changed. Errors are swallowed.
            try
            {
                if (wmPlayer != null && wmPlayer.currentMedia != null && wmPlayer.Ctlcontrols != null)
                {
                    double position = wmPlayer.Ctlcontrols.currentPosition;
                    double duration = wmPlayer.currentMedia.duration;
                    int percent;
                    try
                    {
                        if ((position == 0) || (duration == 0))
                            percent = 0;
                        else
                            percent = Convert.ToInt32((position/Convert.ToDouble(duration))*100.0);
                    }
                    catch
                    {
                        percent = 0;
                    }
                    if (mTrackValue != percent)
                        mTrackValue = percent;
                    // Once per LoadMedia, as soon as playback advances, the player is widened by
                    // one pixel and then restored, which puts it through two resizes.
                    if ((position > 0) && mFirstPlay)
                    {
                        mFirstPlay = false;
                        Size size = wmPlayer.Size;
                        wmPlayer.Size = new Size(size.Width + 1, size.Height);
                        wmPlayer.Size = size;
                    }
                    if (mTrackChange != null)
                        mTrackChange(this, new TrackChangeArgs(percent, wmPlayer.Ctlcontrols.currentPositionString + "/" + wmPlayer.currentMedia.durationString));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any resize of the control recomputes the video layout.
        /// </summary>
        private void UserControl_Resize(object sender, EventArgs e)
        {
            ResizeVideo();
        }


        /// <summary>
        /// Handles media play state changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wmPlayer_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            // Only states 1, 2 and 3 change mVideoState; every other state just refreshes the
            // position. Paused also raises MediaStopped. Stopped clears the captions and resets
            // the index so the next playback rebuilds both lines. Playing resizes first so the
            // control picks up a media size that may have read as zero when PlayFile ran.
            switch (e.newState)
            {
                case 1: //Stopped
                    mVideoState = VideoState.Stopped;
                    OnMediaStopped();
                    ClearCaptions();
                    mCaptionIndex = -1;
                    break;

                case 2: //Paused
                    mVideoState = VideoState.Paused;
                    OnMediaStopped();
                    break;

                case 3: //Playing
                    ResizeVideo();
                    mVideoState = VideoState.Playing;
                    OnMediaStarted();
                    break;
            }

            UpdatePosition();
        }

        /// <summary>
        /// Handles point changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wmPlayer_PositionChange(object sender, _WMPOCXEvents_PositionChangeEvent e)
        {
            // After a seek, the label and buffer are cleared so lines from the old position are
            // not kept; mCaptionIndex is left alone.
            ClearCaptions();
            UpdatePosition();
        }

        #endregion

        #region Constructor

        ///<summary>
        /// Creates a new video control
        ///</summary>
        ///<param name="wfHost">host the control is placed in</param>
        public VideoCtl(WPFWinFormsIntegration.WindowsFormsHost wfHost)
        {
            // uiMode "none" hides the player's own controls, so playback is driven through this
            // class. stretchToFit scales the picture to the player's bounds.
            InitializeComponent();
            wmPlayer.uiMode = "none";
            wmPlayer.stretchToFit = true;
            mWfHost = wfHost;
        }

        #endregion
        #region Windows Form Designer generated code


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds timer1 and cmVideo, so disposing it stops the caption timer.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoCtl));
            pVideo = new Panel();
            wmPlayer = new AxWindowsMediaPlayer();
            pnlCC = new Panel();
            lblClosedCaptioning = new Label();
            timer1 = new Timer(components);
            cmVideo = new ContextMenuStrip(components);
            pVideo.SuspendLayout();
            ((ISupportInitialize) (wmPlayer)).BeginInit();
            pnlCC.SuspendLayout();
            SuspendLayout();
            //
            //pVideo
            //
            pVideo.BackColor = Color.Black;
            pVideo.Controls.Add(wmPlayer);
            pVideo.Controls.Add(pnlCC);
            pVideo.Dock = DockStyle.Fill;
            pVideo.Location = new Point(0, 0);
            pVideo.Name = "pVideo";
            pVideo.Size = new Size(640, 506);
            pVideo.TabIndex = 1;
            //
            //wmPlayer
            //
            wmPlayer.Dock = DockStyle.Fill;
            wmPlayer.Enabled = true;
            wmPlayer.Location = new Point(0, 0);
            wmPlayer.Name = "wmPlayer";
            wmPlayer.OcxState = ((AxHost.State) (resources.GetObject("wmPlayer.OcxState")));
            wmPlayer.Size = new Size(640, 456);
            wmPlayer.TabIndex = 0;
            wmPlayer.TabStop = false;
            wmPlayer.PlayStateChange += wmPlayer_PlayStateChange;
            wmPlayer.PositionChange += wmPlayer_PositionChange;
            //
            //pnlCC
            //
            pnlCC.Controls.Add(lblClosedCaptioning);
            pnlCC.Dock = DockStyle.Bottom;
            pnlCC.Location = new Point(0, 456);
            pnlCC.Margin = new Padding(0);
            pnlCC.Name = "pnlCC";
            pnlCC.Size = new Size(640, 50);
            pnlCC.TabIndex = 2;
            pnlCC.Visible = false;
            //
            //lblClosedCaptioning
            //
            lblClosedCaptioning.BackColor = Color.Black;
            lblClosedCaptioning.BorderStyle = BorderStyle.FixedSingle;
            lblClosedCaptioning.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point,
                                                ((Byte) (0)));
            lblClosedCaptioning.ForeColor = Color.White;
            lblClosedCaptioning.Location = new Point(120, 0);
            lblClosedCaptioning.Margin = new Padding(0);
            lblClosedCaptioning.Name = "lblClosedCaptioning";
            lblClosedCaptioning.Padding = new Padding(20, 0, 0, 0);
            lblClosedCaptioning.Size = new Size(400, 50);
            lblClosedCaptioning.TabIndex = 1;
            lblClosedCaptioning.Tag = "";
            lblClosedCaptioning.Text = "\r\n\r\n\r\n";
            lblClosedCaptioning.TextAlign = ContentAlignment.MiddleLeft;
            //
            //timer1
            //
            timer1.Enabled = true;
            timer1.Interval = 500;
            timer1.Tick += timer1_Tick;
            //
            //cmVideo
            //
            cmVideo.Name = "cmVideo";
            cmVideo.Size = new Size(61, 4);
            //
            //VideoCtl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            Controls.Add(pVideo);
            Name = "VideoCtl";
            Size = new Size(640, 506);
            Resize += UserControl_Resize;
            pVideo.ResumeLayout(false);
            ((ISupportInitialize) (wmPlayer)).EndInit();
            pnlCC.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion


        #endregion

        /// <summary>
        /// Set by LoadMedia and cleared by UpdatePosition after the one-time size nudge.
        /// </summary>
        internal bool mFirstPlay;
        internal Panel pVideo;
        /// <summary>
        /// Enabled at construction with a 500 ms interval; it drives UpdatePosition and the caption
        /// updates.
        /// </summary>
        internal Timer timer1;
        internal IContainer components = null;
        /// <summary>
        /// Chapter menu whose items LoadMedia rebuilds; each item's Tag is the chapter start as a
        /// double.
        /// </summary>
        internal ContextMenuStrip cmVideo;
        internal AxWindowsMediaPlayer wmPlayer;
        internal Label lblClosedCaptioning;
        /// <summary>
        /// Caption band docked at the bottom, 50 pixels tall and hidden by default.
        /// </summary>
        internal Panel pnlCC;
    }


    /// <summary>
    /// Ordered chapter list read from the XML menu file.
    /// </summary>
    public class VideoMenu
    {
        #region Declarations

        internal readonly List<VideoMenuItem> mItems = new List<VideoMenuItem>();

        #endregion

        #region Constructors

        /// <summary>
        /// The file path is the given path with its extension replaced by .mnu. XmlResolver is
        /// null, so no external resources are fetched during load. Every SYNC element at any depth
        /// becomes an item: the trimmed inner text is the title, and the Start attribute is parsed
        /// with en-US rules so a period is always the decimal point. A malformed file, a missing
        /// attribute or a bad number stops parsing, and the items added before it remain.
        /// </summary>
        public VideoMenu(string videoPath)
        {
            string menuFile = Path.ChangeExtension(videoPath, ".mnu");
            try
            {
                if (File.Exists(menuFile))
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(menuFile);
                    foreach (XmlNode node in doc.SelectNodes("//SYNC"))
                        mItems.Add(
                            new VideoMenuItem(node.InnerText.Trim(),
                                              Convert.ToDouble(node.Attributes["Start"].Value,
                                                               System.Globalization.CultureInfo.GetCultureInfo("en-US"))));
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers are visible here.
        /// </summary>
        public List<VideoMenuItem> Items
        {
            get { return mItems; }
        }

        #endregion
    }

    /// <summary>
    /// Immutable chapter entry: a title and a start position in seconds, used as the player
    /// position when seeking.
    /// </summary>
    public class VideoMenuItem
    {
        #region Declarations

        internal readonly string mTitle;
        internal readonly double mStart;

        #endregion

        #region Constructor

        public VideoMenuItem(string title, double start)
        {
            mTitle = title;
            mStart = start;
        }

        #endregion

        #region Properties

        public string Title { get { return mTitle; } }

        public double Start { get { return mStart; } }

        #endregion
    }
}
