namespace DalviLin.Viewers
{
    /// <summary>
    /// The controller shows "Pause" only for Playing; both other states offer "Play".
    /// </summary>
    public enum VideoState
    {
        Stopped,
        Paused,
        Playing
    }
}
