namespace DalviLin.Viewers
{
    /// <summary>
    /// A viewer the course browser shows for a resource. Before it is removed it is stopped, then
    /// asked to post the score or time of what was seen.
    /// </summary>
    public interface IViewer
    {
        void Stop();
        void Score();
    }
}
