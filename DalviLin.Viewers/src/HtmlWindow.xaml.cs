/*
 * A borderless modal window that shows a page in an embedded HTMLViewer and can also play a WAV
 * soundtrack through a Windows Media Player control. The constructor sends download progress to
 * the window's own progress control, then sets the viewer's DataContext to the path, which starts
 * loading. LoadWavAudio creates the player and, on the dispatcher, shows the audio strip, hooks
 * the player's events, sets the URL and starts a one-second timer. Timer ticks, position changes
 * and play-state changes all call updateUI, which moves the grabber and updates the time label.
 * Closing disposes the timer and stops playback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using DalviLin.Controls;


//
// WMP imports
//
using WMPLib;
using AxWMPLib;
using System.Windows.Forms.Integration;

namespace DalviLin.Viewers
{
	/// <summary>
	/// Interaction logic for HtmlWindow.xaml
	/// </summary>
	public partial class HtmlWindow : Window
	{
		public HtmlWindow(string htmlPath)
		{
			this.InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, true, null, null, this.imClose);

			this.htmlViewer.DownloadProgressControl = this.downloadControl;
			// The progress control is assigned before DataContext so that progress from the
			// request DataContext starts reaches this window.
			this.htmlViewer.DataContext = htmlPath;

		}

		private void bClose_Click(object sender, RoutedEventArgs e)
		{
			try {
				// Setting DialogResult closes a window shown with ShowDialog; it throws if the
				// window was not shown modally, and in that case Close is used instead.
				this.DialogResult = true;
			} catch {
				this.Close();
			}
		}

		private AxWindowsMediaPlayer wmp;

		private System.Threading.Timer timer;


		public void LoadWavAudio(string audioPath)
		{
			this.wmp = new AxWindowsMediaPlayer();
			this.wmpHost.Child = wmp;

			ThreadStart playWav =
			delegate() {
				this.wmpStrip.Visibility = Visibility.Visible;
				this.wmp.PlayStateChange += new _WMPOCXEvents_PlayStateChangeEventHandler(playCtrls);
				this.wmp.PositionChange += new _WMPOCXEvents_PositionChangeEventHandler(this.wmp_PositionChange);
				this.wmp.URL = audioPath;
				// System.Threading.Timer fires on a thread-pool thread, so updateTick hands the
				// work to the dispatcher before the player or UI is touched.
				this.timer = new System.Threading.Timer(updateTick, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
			};
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, playWav);
		}


		private void updateTick(object state)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)this.updateUI);
		}


		private void wmp_PositionChange(object sender, _WMPOCXEvents_PositionChangeEvent e)
		{
			this.updateUI();
		}



		private void playCtrls(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
		{
			if (wmp.playState != WMPPlayState.wmppsPlaying || wmp.playState == WMPPlayState.wmppsPaused) {
				SetIcon(imPlay, "play");
			} else {
				SetIcon(imPlay, "pause");
			}
			SetIcon(imStop, "stop");
			SetIcon(imGrabber, "grabber");

			this.updateUI();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.timer != null) this.timer.Dispose();
			if (this.wmp != null) {
				this.wmp.Ctlcontrols.stop();
				this.wmp = null;
			}
		}

		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			SetIcon((Image)sender, (string)((Image)sender).Tag);
		}

		private void Button_MouseLeave(object sender, MouseEventArgs e)
		{
			SetIcon((Image)sender, (string)((Image)sender).Tag);
		}

		private void imPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((Image)sender).CaptureMouse();
			SetIcon((Image)sender, (string)((Image)sender).Tag);
		}

		private void imPlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (((Image)sender).IsMouseCaptured) {
				((Image)sender).ReleaseMouseCapture();
				SetIcon((Image)sender, (string)((Image)sender).Tag);
				// A click counts only if the button is released while the pointer is still over
				// the image it was pressed on.
				if (((Image)sender).IsMouseOver) this.imButton_Click((Image)sender);
			}
		}

		private void imButton_Click(Image image)
		{
			if (image == this.imPlay) {
				// Play toggles: it starts playback unless already playing, and pauses when
				// playing.
				if (wmp.playState != WMPPlayState.wmppsPlaying) wmp.Ctlcontrols.play(); else wmp.Ctlcontrols.pause();
			} else if (image == this.imStop) {
				wmp.Ctlcontrols.stop();
			}
		}

		private void imGrabber_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.imGrabber.CaptureMouse();
		}

		private void imGrabber_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.imGrabber.IsMouseCaptured) this.imGrabber.ReleaseMouseCapture();
		}

		private void imGrabber_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.imGrabber.IsMouseCaptured) {
				if (this.wmp.playState == WMPPlayState.wmppsPlaying)
					this.wmp.Ctlcontrols.pause();

				Point point = e.GetPosition(this.imGrabberStrip);
				// The pointer position across the strip becomes a percentage clamped to 0..100.
				// For example, x=75 on a strip 300 wide gives 25, which seeks to a quarter of the
				// duration. Playback resumes after every move.
				int shift = Convert.ToInt32(point.X / imGrabberStrip.Width * 100);
				if (shift< 0)
					shift = 0;
				if (shift> 100)
					shift = 100;

				this.updateTimelineByVal(shift);

				this.wmp.Ctlcontrols.play();
			}
		}

		private void updateTimelineByVal(int val)
		{
			double sharedVar = wmp.currentMedia.duration;
			// With a duration of 200 s and a value of 25 this gives 50; ToInt64 rounds the product
			// to whole seconds.
			double tmp_point = Convert.ToInt64(Convert.ToDouble(sharedVar) * (Convert.ToDouble(val) / 100d));
			wmp.Ctlcontrols.currentPosition = tmp_point;
		}

		private static void SetIcon(Image image, string namePart)
		{
			string stateName = string.Empty;
			// Names containing '_' are used as they are. Other names get "_down" when pressed with
			// the pointer over them, "_over" when hovered, and no suffix otherwise; "play" hovered
			// loads Images\play_over.png. Tag keeps the base name for the next state change.
			if (!namePart.Contains("_")) {
				if (image.IsMouseCaptured && image.IsMouseOver)
					stateName = "_down";
				else if (image.IsMouseOver)
					stateName = "_over";
			}
			image.Source = new BitmapImage(new Uri(string.Format("Images\\{0}{1}.png", namePart, stateName), UriKind.Relative));
			image.Tag = namePart;
		}

		private void updateUI()
		{
			if (this.wmp != null && this.wmp.currentMedia != null && this.wmp.Ctlcontrols != null) {
				double position = this.wmp.Ctlcontrols.currentPosition;
				double sharedVar = this.wmp.currentMedia.duration;

				int shift;
				try {
					// A zero duration makes the quotient infinite or NaN, ToInt32 then throws, and
					// the grabber falls back to the start.
					shift = Convert.ToInt32((position / Convert.ToDouble(sharedVar)) * 100d);
				} catch{
					shift = 0;
				}

				// The offset is (strip width − grabber width) × fraction, so at 100 the grabber's
				// right edge meets the end of the strip; the time label is blank unless the player
				// is playing.
				imGrabber.Margin = new Thickness((imGrabberStrip.Width - imGrabber.Width) * (Convert.ToDouble(shift)/100), 1, 0, 0);
				timeLabel.Text = (this.wmp.playState == WMPPlayState.wmppsPlaying) ? this.wmp.Ctlcontrols.currentPositionString + "/" + this.wmp.currentMedia.durationString : "";
			}
		}
	}
}
