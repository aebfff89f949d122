// Stand-in for AxInterop.WMPLib, the ActiveX host of the Windows Media Player control. Playing media is a renderer's
// work and is not rebuilt here: the player is a plain control that keeps its media, play state and position, starts
// new media at once as the player's autoStart does, and raises PlayStateChange and PositionChange as they change. Media
// report no duration and no picture size.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
	public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

	public delegate void _WMPOCXEvents_PositionChangeEventHandler(object sender, _WMPOCXEvents_PositionChangeEvent e);

	public class _WMPOCXEvents_PlayStateChangeEvent
	{
		// The new WMPPlayState as a number.
		public int newState;

		public _WMPOCXEvents_PlayStateChangeEvent(int newState)
		{
			this.newState = newState;
		}
	}

	public class _WMPOCXEvents_PositionChangeEvent
	{
	}

	public class AxWindowsMediaPlayer : Control, ISupportInitialize
	{
		private readonly PlayerControls controls;
		private PlayerMedia media;
		private WMPPlayState state = WMPPlayState.wmppsUndefined;

		public AxWindowsMediaPlayer()
		{
			this.controls = new PlayerControls(this);
		}

		public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

		public event _WMPOCXEvents_PositionChangeEventHandler PositionChange;

		public AxHost.State OcxState { get; set; }

		public string uiMode { get; set; } = "full";

		public bool stretchToFit { get; set; }

		public IWMPControls Ctlcontrols
		{
			get { return this.controls; }
		}

		public WMPPlayState playState
		{
			get { return this.state; }
		}

		public string URL
		{
			get { return this.media != null ? this.media.url : ""; }
			set { this.currentMedia = this.newMedia(value); }
		}

		public IWMPMedia currentMedia
		{
			get { return this.media; }
			set
			{
				this.media = (PlayerMedia)value;
				this.controls.position = 0;
				this.SetState(this.media != null ? WMPPlayState.wmppsPlaying : WMPPlayState.wmppsStopped);
			}
		}

		public IWMPMedia newMedia(string url)
		{
			return new PlayerMedia(url);
		}

		// The control is its own player object.
		public object GetOcx()
		{
			return this;
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}

		private void SetState(WMPPlayState newState)
		{
			this.state = newState;
			if (this.PlayStateChange != null)
				this.PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)newState));
		}

		// Positions are shown as minutes and seconds, e.g. 75.4 as 01:15.
		private static string TimeString(double seconds)
		{
			return string.Format("{0:00}:{1:00}", (int)(seconds / 60), (int)(seconds % 60));
		}

		private class PlayerMedia : IWMPMedia
		{
			internal readonly string url;

			internal PlayerMedia(string url)
			{
				this.url = url;
			}

			public int imageSourceWidth { get { return 0; } }

			public int imageSourceHeight { get { return 0; } }

			public double duration { get { return 0; } }

			public string durationString { get { return TimeString(0); } }
		}

		private class PlayerControls : IWMPControls
		{
			private readonly AxWindowsMediaPlayer player;
			internal double position;

			internal PlayerControls(AxWindowsMediaPlayer player)
			{
				this.player = player;
			}

			public double currentPosition
			{
				get { return this.position; }
				set
				{
					this.position = value;
					if (this.player.PositionChange != null)
						this.player.PositionChange(this.player, new _WMPOCXEvents_PositionChangeEvent());
				}
			}

			public string currentPositionString
			{
				get { return TimeString(this.position); }
			}

			public void play()
			{
				if (this.player.media != null && this.player.state != WMPPlayState.wmppsPlaying)
					this.player.SetState(WMPPlayState.wmppsPlaying);
			}

			public void pause()
			{
				if (this.player.state == WMPPlayState.wmppsPlaying)
					this.player.SetState(WMPPlayState.wmppsPaused);
			}

			// Stopping goes back to the start.
			public void stop()
			{
				this.position = 0;
				if (this.player.state == WMPPlayState.wmppsPlaying || this.player.state == WMPPlayState.wmppsPaused)
					this.player.SetState(WMPPlayState.wmppsStopped);
			}
		}
	}
}
