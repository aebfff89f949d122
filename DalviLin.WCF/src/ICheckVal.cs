/*
 * Interface for getting unsigned check values, either default or for an offset, and an installed
 * version string.
 */
namespace DalviLin.WCF
{
    public interface ICheckVal
    {
        uint GetDefaultCheckVal();
        uint GetOffsetCheckVal(int offset);
        string GetInstalledVersion();
    }
}
