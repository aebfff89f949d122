namespace DalviLin.Viewers
{
    /// <summary>
    /// Default(Preload) leaves Path, Title and ZipPath all null.
    /// </summary>
    public struct Preload
    {
        public string Path;
        public string Title;
        public string ZipPath;

        public Preload(string path, string title)
        {
            Path = path;
            // A struct constructor must assign every field, so ZipPath is set to null here when no
            // zip path is given.
            ZipPath = null;
            Title = title;
        }

        /// <summary>
        /// Writes preloads Zip path and content path.
        /// </summary>
        /// <param name="path">Content path.</param>
        /// <param name="zipPath">Zip path.</param>
        public Preload(string path, string zipPath, string title)
        {
            Path = path;
            ZipPath = zipPath;
            Title = title;
        }
    }
}
