namespace DalviLin.Viewers
{
    /// <summary>
    /// A viewer whose content can be printed; the course browser shows its Print link for it.
    /// </summary>
    public interface IPrint
    {
        void Print();
    }
}
