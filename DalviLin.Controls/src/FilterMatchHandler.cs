namespace DalviLin.Controls
{
    /// <summary>
    /// Tells whether a data item passes a <see cref="Filter"/>.
    /// </summary>
    public delegate bool FilterMatchHandler(object dataItem);
}
