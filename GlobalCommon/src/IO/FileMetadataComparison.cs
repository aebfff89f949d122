/*
 * Three-way result: metadata matches, or the local or server copy is preferred.
 */
namespace GlobalCommon.IO
{
    public enum FileMetadataComparison
    {
        Same,
        PreferLocal,
        PreferServer
    }
}
