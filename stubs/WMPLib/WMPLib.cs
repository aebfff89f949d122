// Stand-in for Interop.WMPLib, the interop of the Windows Media Player type library: the play states, the media and the
// transport controls that the viewers use. The player (AxWMPLib.AxWindowsMediaPlayer) implements them.
namespace WMPLib
{
	public enum WMPPlayState
	{
		wmppsUndefined,
		wmppsStopped,
		wmppsPaused,
		wmppsPlaying
	}

	public interface IWMPMedia
	{
		int imageSourceWidth { get; }
		int imageSourceHeight { get; }
		double duration { get; }
		string durationString { get; }
	}

	public interface IWMPControls
	{
		double currentPosition { get; set; }
		string currentPositionString { get; }
		void play();
		void pause();
		void stop();
	}
}
