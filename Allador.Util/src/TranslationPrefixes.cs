namespace Allador.Util
{
    /// <summary>
    /// Names of the files a download works with beside its target, and the separator of package
    /// part names.
    /// </summary>
    public static class TranslationPrefixes
    {
        public const string PackageResourceRoot = "/";
        // The partial file, the file whose checksum failed, its restart record and its server metadata
        public const string ItemTempExtension = ".partial";
        public const string ItemFaultedTempExtension = ".faulted";
        public const string ObjectInfoMetaExtension = ".progress";
        public const string ObjectMetaExtension = ".meta";
    }

    public static class AlladorFileExtension
    {
        // Lists the metadata of the files in its folder of a package
        public const string Metadata = ".orbmetadata";
    }
}
