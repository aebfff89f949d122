namespace XSimDb
{
    /// <summary>
    /// A reference collection of any persistent type, built in memory rather than loaded from a
    /// database field.
    /// </summary>
    public class FauxRefCollection : ReferenceCollection<Persistent>
    {
    }
}
